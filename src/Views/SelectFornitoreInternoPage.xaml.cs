/*
 * Groups internal lots for a list page, first by the text after the first "/" in each lot's
 * description, lowercased, then by creation day. Selecting a day group opens a page for that
 * group's lots. The refresh toolbar item rebuilds the groups, and the search bar narrows the name
 * groups shown.
 */
using MelleZo.Models;
using MelleZo.Util;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectFornitoreInternoPage : ContentPage
    {
        /// <summary>
        /// LoadItems refills this collection in place, and Filter replaces the list's source with a
        /// query over it.
        /// </summary>
        private ObservableCollection<GruppoLottiInterni> Items { get; set; }

        public SelectFornitoreInternoPage()
        {
            InitializeComponent();

            Items = new ObservableCollection<GruppoLottiInterni>();

            ItemsListView.ItemsSource = Items;

            LoadItems();

            Title = "Selezione Lotti interni";

            this.AddCommonToolbar();
        }

        private void LoadItems()
        {
            Items.Clear();
            var lotti = AppManager.Magazzino.GetLottiInterni();
            foreach (var l in lotti)
            {
                //estrapolo il nome del produttore
                var idx = l.Lotto.Descrizione.IndexOf("/");
                // Descriptions without "/" are skipped, so those lots appear in no group;
                // "X/Rossi" goes into group "rossi".
                if (idx < 0)
                    continue;
                string nome = l.Lotto.Descrizione.Substring(idx + 1).ToLower();
                // Both sides are lowercased, so "Rossi" and "ROSSI" share one group.
                var nv = Items.FirstOrDefault(o => o.Nome.ToLower() == nome);
                if (nv == null)
                {
                    nv = new GruppoLottiInterni() { Nome = nome };
                    Items.Add(nv);
                }

                // Comparing .Date gives one sub-group per calendar day, whatever the time of
                // creation.
                var ng = nv.FirstOrDefault(o => o.Data.Date == l.Lotto.DataCreazione.Date);
                if (ng == null)
                {
                    ng = new GruppoLotti() { Data = l.Lotto.DataCreazione.Date };
                    nv.Add(ng);
                }
                ng.Add(l);
            }
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Only day-group rows lead to navigation; any other selection returns early.
            var item = args.SelectedItem as GruppoLotti;
            if (item == null)
                return;

            await Navigation.PushAsync(new SelectLottiInterniPage(item));

            // deselect
            ((ListView)sender).SelectedItem = null;
        }



        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (aggiorna == sender)
                LoadItems();
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text puts the full collection back as the source.
            if (string.IsNullOrEmpty(searchbar1.Text))
                ItemsListView.ItemsSource = Items;
            else
            {
                Filter();
            }
        }


        private void Filter()
        {
            string filter = searchbar1.Text.ToLower();
            var result = from o in Items
                         where (o.Nome ?? "").ToLower().Contains(filter)
                         select o;
            // The query is lazy and only evaluated when the ListView enumerates it.
            ItemsListView.ItemsSource = result;
        }
    }
}
