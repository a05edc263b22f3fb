/*
 * Shows pending arrival records grouped by supplier id and lets the user choose one group, or some
 * entries of one group, to hand back to the caller. On appearing it subscribes once to
 * "LastLoadedArrivo", runs the loader command, and rebuilds the groups with CreaGruppi when that
 * message arrives. Arrivals passed to the constructor form a first, preselected group;
 * unregistered arrivals with the same causale are added as duplicated entries. The search bar
 * swaps the list source for a filtered view of Items, and the select button sends the choice as
 * "NewGruppoArrivi" before popping the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelleZo.Models;
using MelleZo.Util;

namespace MelleZo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectArriviPage : ContentPage, ICleanUp
    {
        /// <summary>
        /// The only collection the groups live in; searching points the list view at a query over
        /// it instead of changing it.
        /// </summary>
        ObservableCollection<GruppoArrivi> Items;
        /// <summary>
        /// Arrivals the caller already chose, or null with the first constructor; CreaGruppi puts
        /// them in the first group with Selected set.
        /// </summary>
        List<Arrivo> _selected = null;
        /// <summary>
        /// Only arrivals whose Causale equals this value are offered.
        /// </summary>
        CausaleArrivo _causale = CausaleArrivo.NonSpecificato;

        public SelectArriviPage(CausaleArrivo causale)
		{
			InitializeComponent();
            _causale = causale;
            Title = "Registrazioni in sospeso";
            Items = new ObservableCollection<GruppoArrivi>();
            ItemsListView.ItemsSource = Items;
        }

        public SelectArriviPage(List<Arrivo> arrivi, CausaleArrivo causale)
        {
            InitializeComponent();
            Title = "Registrazioni in sospeso";
            _causale = causale;
            _selected = arrivi;
            Items = new ObservableCollection<GruppoArrivi>();
            ItemsListView.ItemsSource = Items;
            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The handler unsubscribes itself first, so calling OnAppearing again, as the refresh
            // button does, never stacks handlers; the stack check skips rebuilding once the page
            // has been popped.
            MessagingCenter.Subscribe<List<Arrivo>>
                (this, "LastLoadedArrivo", (lista) =>
                {
                    MessagingCenter.Unsubscribe<List<Arrivo>>(this, "LastLoadedArrivo");
                    if (!Navigation.NavigationStack.Contains(this))
                        return;// We are not the active page

                    CreaGruppi();
                });
            // Subscribing before running the command means a message the command sends right away
            // is not missed.
            AppManager.Arrivi.LoadLastItemsCommand.Execute(null);
        }

        private void Reload()
        {
            // Same one-shot pattern as OnAppearing, but waiting for "CompletedArrivo" after the
            // full load command.
            MessagingCenter.Subscribe<List<Arrivo>>
                (this, "CompletedArrivo", (lista) =>
                {
                    MessagingCenter.Unsubscribe<List<Arrivo>>(this, "CompletedArrivo");
                    if (!Navigation.NavigationStack.Contains(this))
                        return;// We are not the active page
                    CreaGruppi();
                });
            Items.Clear();
            AppManager.Arrivi.LoadItemsCommand.Execute(null);
        }

        private void CreaGruppi()
        {
            // Rebuilds from scratch, so repeated messages don't duplicate groups.
            Items.Clear();
            /*i normali*/
            if (_selected != null && _selected.Count > 0)
            {
                // The group takes the supplier id of the first preselected arrival, and every
                // preselected arrival goes into it whatever its own supplier id.
                GruppoArrivi _group = new GruppoArrivi()
                {
                    IdFornitore = _selected[0].IdFornitore
                };
                foreach (Arrivo arr in _selected)
                {
                    SelectArrivi _arr = new SelectArrivi()
                    {
                        Arrivo = arr,
                        Selected = true
                    };
                    _group.Add(_arr);
                }
                Items.Add(_group);
            }
            List<Arrivo> list = AppManager.Arrivi.GetArriviNonRegistrati();
            IEnumerable<IGrouping<string, Arrivo>> _gruppi = list.GroupBy(o => o.IdFornitore);

            foreach (var item in _gruppi)
            {
                // A match exists only for the supplier of the preselected group, since Items holds
                // nothing else yet.
                GruppoArrivi _group = Items.FirstOrDefault(o => o.IdFornitore == item.Key);
                /*fatture aggiunte*/
                if (_group != null)
                {
                    foreach (Arrivo arr in item)
                    {
                        SelectArrivi _arr = _group.Find(o => o.Arrivo.Id == arr.Id);
                        // Arrivals already in the group by Id are skipped; new ones are added as
                        // copies from Duplica and start unselected.
                        if (_arr == null && arr.Causale==_causale)
                        {
                            _arr = new SelectArrivi()
                            {
                                Arrivo = AppManager.Arrivi.Duplica(arr)
                            };
                            _group.Add(_arr);
                        }
                    }
                }
                /*tutte le fatture di quel fornitore*/
                else
                {
                    _group = new GruppoArrivi()
                    {
                        IdFornitore = item.Key
                    };
                    foreach (Arrivo arr in item)
                    {
                        // Arrivals already in _selected are skipped, so a preselected arrival from
                        // another supplier is not listed twice.
                        bool _found = false;
                        if (_selected != null)
                            _found = _selected.Find(o => o.Id == arr.Id) != null;
                        if (!_found && arr.Causale == _causale)
                        {
                            SelectArrivi _arr = new SelectArrivi()
                            {
                                Arrivo = AppManager.Arrivi.Duplica(arr)
                            };
                            _group.Add(_arr);
                        }
                    }
                    // A supplier with no arrival of the wanted causale gets no group.
                    if (_group.Count >0)
                        Items.Add(_group);
                }
            }
            // Restores the full list in case a search had replaced the source.
            ItemsListView.ItemsSource = Items;
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(searchbar1.Text))
                ItemsListView.ItemsSource = Items;
            else
            {
                Filter();
            }
        }

        private void Filter()
        {
            string _search = searchbar1.Text.ToLower();
            // Case-insensitive substring match on the supplier name, so "ros" matches "Rossi"; a
            // null name counts as empty.
            var _filtered = Items.Where(o => (o.FornitoreName ?? "").ToLower().Contains(_search));
            ItemsListView.ItemsSource = _filtered;
        }


        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Refresh reuses the subscribe-and-load path of OnAppearing.
            if (aggiorna == sender)
            {
                OnAppearing();
                return;
            }
            if (aggiungi == sender)
            {
                await Navigation.PushAsync(new NewArrivoPage());
                return;
            }
            /*salta se non seleziona niente*/
            if (seleziona==sender)
            {
                // The first group marked Selected is sent whole; otherwise the first group with
                // any selected entry is trimmed to those entries in place and sent, e.g. group two
                // with only entry B checked goes back holding B alone.
                foreach (GruppoArrivi _gruppo in Items)
                {
                    if (_gruppo.Selected)
                    {
                        MessagingCenter.Send<GruppoArrivi>(_gruppo, "NewGruppoArrivi");
                        await Navigation.PopAsync();
                        return;
                    }
                    else
                    {
                        foreach (SelectArrivi _arr in _gruppo)
                        {
                            if (_arr.Selected)
                            {
                                _gruppo.RemoveAll(o => o.Selected==false);
                                MessagingCenter.Send<GruppoArrivi>(_gruppo, "NewGruppoArrivi");
                                await Navigation.PopAsync();
                                return;
                            }
                        }
                    }
                }
                // With nothing chosen an empty group is still sent, so the listener always gets a
                // reply.
                MessagingCenter.Send<GruppoArrivi>(new GruppoArrivi(), "NewGruppoArrivi");
                await Navigation.PopAsync();
            }
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {

        }

        /// <summary>
        /// Turning a group's switch on clears the flag on every other group, so at most one group
        /// stays selected this way; turning it off changes nothing.
        /// </summary>
        private void Switch_Fornitore_Toggled(object sender, ToggledEventArgs e)
        {
            if (!e.Value)
                return;
            Switch _sw = sender as Switch;
            GruppoArrivi _tuttifornitori = _sw.BindingContext as GruppoArrivi;
            if (_tuttifornitori == null)
                return;
            foreach (GruppoArrivi _group in Items)
            {
                if (_group != _tuttifornitori)
                {
                    _group.Selected = false;
                }
            }
            ItemsListView.SelectedItem = null;
        }

        /// <summary>
        /// Covers leaving the page before a load message arrives, when the one-shot handlers would
        /// otherwise stay subscribed.
        /// </summary>
        public void CleanUp()
        {
            MessagingCenter.Unsubscribe<List<Arrivo>>(this, "LastLoadedArrivo");
            MessagingCenter.Unsubscribe<List<Arrivo>>(this, "CompletedArrivo");
        }
    }
}
