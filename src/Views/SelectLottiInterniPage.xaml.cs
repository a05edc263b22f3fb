/*
 * Lists a group's stock lots for selection; saving turns the chosen lots into a new incoming
 * document, opens it, then drops those lots from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleZo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectLottiInterniPage : ContentPage {
        public System.Collections.ObjectModel.ObservableCollection<Stock> Items { get; set; }
        public SelectLottiInterniPage(Util.GruppoLotti gruppo) {
            InitializeComponent();
            // The group's lots are copied into a new observable collection, so later removals
            // update the bound list without touching the group.
            Items = new System.Collections.ObjectModel.ObservableCollection<Stock>(gruppo);
            this.BindingContext = this;
            this.AddCommonToolbar();
            this.Title = "Selezione Lotti interni";
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            // Selected lives on shared Stock objects, so clearing it here keeps stale ticks from
            // reappearing elsewhere.
            foreach (var item in Items)
                item.Selected = false;
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e) {
            if (salva == sender) {
                var items = Items.Where(o=>o.Selected).ToList();
                // With nothing selected, no document is created.
                if (items.Count==0)
                    return;
                var newDoc = AppManager.DDTIngresso.CreaFatturaDaLottiInterni( items );
                await Navigation.PushAsync(new NewDocIngressoTabbedPage(newDoc));
                // Selection was captured at 29, so it survives OnDisappearing clearing flags
                // during the push.
                foreach (var item in items) {
                    item.Selected = false;
                    Items.Remove(item);
                }
            }
        }
    }
}
