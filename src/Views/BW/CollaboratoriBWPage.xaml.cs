/*
 * Shows the collaborators held by the shared AppManager.Collaboratori view model in a searchable
 * list, in one of two modes chosen at construction. In selection mode, tapping a row sends the
 * chosen Collaboratore through MessagingCenter and pops back. Otherwise, tapping a row or its edit
 * button opens NewCollaboratorePage. Row buttons also delete through a message or start navigation
 * to the collaborator's address. The list source is always set from code, either the full Items
 * collection or a filtered query, and it is reapplied on appearing and after deletions.
 */
#pragma warning disable CS0414
#pragma warning disable CS0105
#pragma warning disable CS0618
#pragma warning disable CS0169
#pragma warning disable CS0649
#pragma warning disable IDE1006
#pragma warning disable CA2211
#pragma warning disable 1591
namespace MelleZo.Views.BW {
    using System;
    using System.Linq;
    using System.ComponentModel;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using MelleZo.ViewModels;
    using MelleZo.Views;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\BW\\CollaboratoriBWPage.xaml")]
    public partial class CollaboratoriBWPage : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// The shared view model from AppManager, kept here so it can be reassigned as
        /// BindingContext to force a refresh.
        /// </summary>
        private global::MelleZo.ViewModels.CollaboratoriViewModel viewModel;
        
        /// <summary>
        /// When true, tapping a row returns the item to the caller instead of opening it for
        /// editing.
        /// </summary>
        private bool _selection = false;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.ToolbarItem aggiungi;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.ToolbarItem aggiorna;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.SearchBar searchbar1;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.ListView ItemsListView;
        
        public CollaboratoriBWPage(bool selection = false) {
            // Must run first so the named controls exist before the toolbar and bindings use them.
            this.InitializeComponent();
            this.BindingContext = viewModel = AppManager.Collaboratori;
            this.Title = viewModel.Title;
            this.AddCommonToolbar();
            _selection = selection;
        }
        
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args) {
            // A null item also arrives when the selection is cleared in code at the end of this
            // method, so that call ends here harmlessly.
            var item = args.SelectedItem as Models.Collaboratore;
            if (item == null)
                return;
            if (_selection)
            {
                //Registra la selezione ed esce
                MessagingCenter.Send(item, "SelectCollaboratore");
                await Navigation.PopAsync();
            }
            else
            {
                // The edit page receives the result of Duplica for the tapped item, not the listed
                // instance itself.
                var page = new NewCollaboratorePage(AppManager.Collaboratori.Duplica(item));
                page.Salva += (ss, ee) => {
                    // Assigning the same object again would not change the property, so clearing
                    // it first makes every binding re-evaluate after a save.
                    BindingContext = null;
                    BindingContext = viewModel; //// Forza Refresh
                };
                await Navigation.PushAsync(page);
                //// Annulla selezione
                ((ListView)sender).SelectedItem = null;
            }
        }
        
        protected override void OnAppearing() {
            base.OnAppearing();
            // Loads only when nothing is shown, no load has finished and none is running, so
            // returning to the page does not reload each time.
            if (viewModel.Items.Count == 0 && !viewModel.LoadComplete && !viewModel.IsBusy)
                viewModel.LoadItemsCommand.Execute(null);
            // Reapplies the current search text so changes made on other pages appear; the handler
            // ignores its arguments, so nulls are fine.
            SearchBar_TextChanged(null, null);
        }
        
        async void Button_Clicked(object sender, EventArgs e) {
            var button = sender as Button;
            // The row's Collaboratore comes from the button's BindingContext; any other context
            // makes the handler do nothing.
            var item = button.BindingContext as Models.Collaboratore;
            if (item == null)
                return;
            var page = new NewCollaboratorePage(AppManager.Collaboratori.Duplica(item));
            page.Salva += (ss, ee) => {
                BindingContext = null;
                BindingContext = viewModel; //// Forza Refresh
            };
            await Navigation.PushAsync(page);
        }
        
        async void Button_Clicked_1(object sender, EventArgs e) {
            var button = sender as Button;
            var item = button.BindingContext as Models.Collaboratore;
            if (item == null)
                return;
            var response = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezonato?", "Elimina", "Annulla");
            if (response)
            {
                // The removal is left to whoever subscribes to this message; the list source is
                // rebound right after.
                MessagingCenter.Send(item, "DeleteCollaboratore");
                SearchBar_TextChanged(null, null);
            }
        }
        
        async void Button_Clicked_3(object sender, EventArgs e) {
            var button = sender as Button;
            var item = button.BindingContext as Models.Collaboratore;
            if (item == null)
                return;
            // Copies the collaborator's address fields into the shape the location service takes.
            var destinazione = new Models.IndirizzoSpedizione()
            {
                CAP = item.CAP,
                Citta = item.Citta,
                Indirizzo = item.Indirizzo,
                Posizione = item.Posizione,
                Provincia = item.Provincia,
                Paese = item.Paese,
            };
            //Richiama comando di componente esterno per localizzare la destinazione
            await DependencyService.Get<Services.IGetLocation>().NavigaVerso(destinazione, this.Parent as Page);
        }
        
        async void ToolbarItem_Clicked(object sender, EventArgs e) {
            // Both toolbar items share this handler and are told apart by reference.
            if (aggiorna == sender)
                viewModel.LoadItemsCommand.Execute(null);
            else if (aggiungi == sender)
            {
                var page = new NewCollaboratorePage();
                await Navigation.PushAsync(page);
                // Reset Campo a condizione di partenza
                page = null;
            }
        }
        
        void SearchBar_TextChanged(object sender, TextChangedEventArgs e) {
            // A null or empty text shows the whole collection.
            if (string.IsNullOrEmpty(searchbar1.Text))
                ItemsListView.ItemsSource = viewModel.Items;
            else
                Filter();
        }
        
        void Filter() {
            // The search is a case-insensitive substring match on Nome or Description, with null
            // fields treated as empty. For example, typing "Ros" becomes "ros" and matches a Nome
            // of "Rossi".
            var SearchText = searchbar1.Text.ToLower();
            var filtered = viewModel.Items.Where(o =>
            (o.Nome ?? "").ToLower().Contains(SearchText) ||
            (o.Description ?? "").ToLower().Contains(SearchText)
            );
            // The query is lazy, so it runs whenever the list enumerates it, against the current
            // contents of Items.
            ItemsListView.ItemsSource = filtered;
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void __InitComponentRuntime() {
            // Loads the page layout, then binds each field to the element with the same name. A
            // name missing from the layout leaves its field null.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(CollaboratoriBWPage));
            aggiungi = this.FindByName<ToolbarItem>("aggiungi");
            aggiorna = this.FindByName<ToolbarItem>("aggiorna");
            searchbar1 = this.FindByName<SearchBar>("searchbar1");
            ItemsListView = this.FindByName<ListView>("ItemsListView");
        }
    }
}
