/*
 * Shows the items returned by GetPesateNonRegistrati, grouped by IdCliente, so the user can tick a
 * whole group or single items and send one group back as "NewGruppoPesate" before the page pops.
 * On appearing, the page clears the list, subscribes once to "LastLoadedPesata" and runs the
 * loader; when the message arrives, CreaGruppi rebuilds the groups. Reload does the same with
 * "CompletedPesata" and LoadItemsCommand. Both subscriptions are removed in OnDisappearing and
 * CleanUp, and the search bar swaps the list source for groups filtered by client name.
 */
using MelleZo.Models;
using MelleZo.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectPesatePage : ContentPage, ICleanUp
    {
        ObservableCollection<GruppoPesate> Items { get; set; }

        /// <summary>
        /// Items passed to the second constructor and null with the first. The IdCliente of the
        /// first of them decides which group is listed first.
        /// </summary>
        List<Pesata> _selected = null;
        string _iddoc = null;
        /// <summary>
        /// Only items with this Causale are added from the other groups, and only items with it
        /// start ticked in the first group.
        /// </summary>
        CausalePesata _causale;
        public SelectPesatePage(CausalePesata causale) 
        {
            InitializeComponent();
            _causale = causale;
            Title = "Registrazioni in sospeso";
            Items = new ObservableCollection<GruppoPesate>();
            ItemsListView.ItemsSource = Items;
        }

        public SelectPesatePage(List<Pesata> pesate, string iddoc, CausalePesata causale) 
        {
            InitializeComponent();

            _causale = causale;
            Title = "Registrazioni in sospeso";
            _selected = pesate;
            Items = new ObservableCollection<GruppoPesate>();
            _iddoc = iddoc;
            ItemsListView.ItemsSource = Items;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Items.Clear();

            // The subscription comes before Execute so a message sent during the command is not
            // missed. The handler unsubscribes itself so it rebuilds once per appearing, and it
            // skips the rebuild if the page has left the navigation stack.
            MessagingCenter.Subscribe<List<Pesata>>(this, "LastLoadedPesata", (lista) =>
            {
                MessagingCenter.Unsubscribe<List<Pesata>>(this, "LastLoadedPesata");
                if (!Navigation.NavigationStack.Contains(this)) return;
                CreaGruppi();
            });

            AppManager.Pesate.LoadLastItemsCommand.Execute(null);
        }

        void CreaGruppi()
        {
            var cpesate = AppManager.Pesate.GetPesateNonRegistrati(_iddoc);
            var cpesategruppo = cpesate.GroupBy(o => o.IdCliente).ToList();

            if(_selected != null && _selected.Count > 0)
            {
                // Only the client of the first item in _selected is looked up.
                var gr = cpesategruppo.FirstOrDefault(o => o.Key == _selected[0].IdCliente);
                if (gr != null)
                {
                    var gp = new GruppoPesate
                    {
                        IdCliente = gr.Key
                    };
                    // Every item of the matched group is shown, whatever its Causale, and each row
                    // wraps what Duplica returns. For example, if the group holds ids 1, 2 and 3
                    // and _selected holds 2 with the same Causale, three rows appear and only 2 is
                    // ticked.
                    foreach (Pesata arr in gr)
                    {
                        var np = new SelectPesate
                        {
                            Pesata = AppManager.Pesate.Duplica(arr)
                        };
                        gp.Add(np);

                        var exist = _selected.Find(o => o.Id == arr.Id);
                        if (exist != null && arr.Causale == _causale)
                        {
                            np.Selected = true;
                        }
                    }
                    Items.Add(gp);

                    // This stops the loop below from adding the matched group a second time.
                    cpesategruppo.Remove(gr);
                }
                else
                {
                    // If the client has no loaded items, the group is built from _selected alone,
                    // with every row ticked and no Causale check.
                    var gp = new GruppoPesate
                    {
                        IdCliente = _selected[0].IdCliente
                    };
                    foreach(var arr in _selected)
                    {
                        var np = new SelectPesate
                        {
                            Pesata = AppManager.Pesate.Duplica(arr)
                        };
                        np.Selected = true;
                        gp.Add(np);
                    }
                    Items.Add(gp);
                }
            }

            foreach (var gr in cpesategruppo)
            {
                var gp = new GruppoPesate
                {
                    IdCliente = gr.Key
                };
                foreach (Pesata arr in gr)
                {
                    // Items already in _selected are skipped in the other groups, so they show
                    // only in the first group.
                    if (_selected != null && _selected.Find(o => o.Id == arr.Id ) != null) continue;

                    if (arr.Causale == _causale)
                    {
                        var np = new SelectPesate
                        {
                            Pesata = AppManager.Pesate.Duplica(arr),
                        };
                        gp.Add(np);
                    }
                }
                // A group left empty by the skip and Causale filters is not listed.
                if(gp.Count > 0) 
                    Items.Add(gp);
            }
        }

        void Reload()
        {
            // This uses the same once-only pattern as OnAppearing, but waits for "CompletedPesata"
            // after the full LoadItemsCommand.
            MessagingCenter.Subscribe<List<Pesata>>(this, "CompletedPesata", (lista) =>
            {
                MessagingCenter.Unsubscribe<List<Pesata>>(this, "CompletedPesata");
                if (!Navigation.NavigationStack.Contains(this)) return;
                CreaGruppi();
            });

            Items.Clear();
            AppManager.Pesate.LoadItemsCommand.Execute(null);
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<List<Pesata>>(this, "CompletedPesata");
            MessagingCenter.Unsubscribe<List<Pesata>>(this, "LastLoadedPesata");
            base.OnDisappearing();
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text restores the live collection as the list source.
            if (string.IsNullOrEmpty(searchbar1.Text))
                ItemsListView.ItemsSource = Items;
            else
            {
                Filter();
            }
        }

        void Filter()
        {
            var search = searchbar1.Text.ToLower();
            // The match is case-insensitive and treats a null ClienteName as empty, so "ros"
            // matches "Rossi". The source is a query over Items, not an observable collection, so
            // later changes to Items do not refresh the list.
            var l2 = Items.Where(o => (o.ClienteName ?? "").ToLower().Contains(search));
            ItemsListView.ItemsSource = l2;
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // The checks compare the sender with each toolbar item by reference and run as
            // separate ifs.
            if (aggiorna == sender)
            {
                Reload();
            }

            if (aggiungi == sender)
            {
                await Navigation.PushAsync(new SelectStockPage());
            }

            if (seleziona == sender)
            {
                //Invia un evento anche se non ne è stato selezionato neanche uno
                //per avvertire che è stata eseguita una selezione
                //questo perchè l'utente potrebbe cmq aver creato delle nuove pesate
                foreach (var gr in Items)
                {
                    // The first group with Selected set is sent whole. Otherwise the first group
                    // holding any ticked item is sent. At most one group is sent either way.
                    if(gr.Selected)
                    {
                        MessagingCenter.Send(gr, "NewGruppoPesate");
                        await Navigation.PopAsync();
                        return;
                    }
                    else
                    {
                        foreach(var arr in gr)
                        {
                            if(arr.Selected)
                            {
                                // The unticked rows are removed from the group object held in
                                // Items before it is sent.
                                gr.RemoveAll(o => o.Selected == false);

                                MessagingCenter.Send(gr, "NewGruppoPesate");
                                await Navigation.PopAsync();
                                return;
                            }
                        }
                    }
                }

                MessagingCenter.Send(new GruppoPesate(), "NewGruppoPesate");
                await Navigation.PopAsync();
            }
        }

        void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            
        }

        void Switch_Fornitore_Toggled(object sender, ToggledEventArgs e)
        {
            // Only switching a group on acts; switching it off leaves the other groups as they
            // are.
            if (!e.Value)
                return;

            var sw = sender as Switch;
            var gruppo = sw.BindingContext as GruppoPesate;
            if (gruppo == null)
                return;

            // Clearing Selected on every other group keeps at most one group switched on through
            // this handler.
            foreach(var gr in Items)
            {
                if(gr != gruppo)
                {
                    gr.Selected = false;
                }
            }
            ItemsListView.SelectedItem = null;
        }

        /// <summary>
        /// This removes the same two subscriptions as OnDisappearing, for callers that use
        /// ICleanUp.
        /// </summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<List<Pesata>>(this, "LastLoadedPesata");
            MessagingCenter.Unsubscribe<List<Pesata>>(this, "CompletedPesata");
        }
    }
}
