/*
 * A Xamarin.Forms page for creating or editing a PrimaNotaItem, with itself as the binding
 * context. The constructor used decides whether saving sends "AddPrimaNota" or "EditPrimaNota"
 * through MessagingCenter. Deleting sends "DeletePrimaNota" after the user confirms. Choosing a
 * counterparty pushes a list page and waits for a single selection message, and CleanUp drops any
 * subscription still pending.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using MelleZo.Models;
using Xamarin.Forms;

namespace MelleZo.Views {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute(@"C:\Users\devuser\source\repos\MelleZo\MelleZo\MelleZo\Views\NewNotaPage.xaml")]
    public partial class NewNotaPage : global::Xamarin.Forms.ContentPage, ICleanUp {
        
        /// <summary>
        /// Set to true only by the parameterless constructor; otherwise it keeps its default false,
        /// so saving sends the edit message instead of the add message.
        /// </summary>
        private bool _nuova;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ToolbarItem save;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ToolbarItem elimina;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Entry entry_fornitore;
        
        public PrimaNotaItem Item { get; set; }
        
        public NewNotaPage() {
            InitializeComponent();
            _nuova = true;
            // A new item gets a fresh Guid string as Id and today's date at midnight.
            Item = new PrimaNotaItem { Id = Guid.NewGuid().ToString(), Data = DateTime.Today };
            // Bindings resolve against the page itself, so both Item and ContiId are reachable
            // from the markup.
            BindingContext = this;
            Extensions.AddCommonToolbar(this);
        }
        
        public NewNotaPage(PrimaNotaItem nota) {
            InitializeComponent();
            Item = nota;
            BindingContext = this;
            Extensions.AddCommonToolbar(this);
        }
        
        private async void ToolbarItem_Clicked(object sender, EventArgs e) {
            if (sender == save) {
                string messaggio = "";
                // Checks run in order and only the first failure is reported; an item missing both
                // conto and causale shows only the conto message.
                if (string.IsNullOrEmpty(Item.IdConto))
                    messaggio = "Inserire il conto dell'operazione.";
                else if (string.IsNullOrEmpty(Item.Causale))
                    messaggio = "Inserire la causale.";
                else if (Item.Avere == 0m && Item.Dare == 0m)
                    messaggio = "Impostare Dare o Avere";
                
                // An empty message means every check passed.
                if (messaggio != "") {
                    await DisplayAlert(" Inserimento dati", messaggio, "Ok");
                    return;
                }
                
                // The item itself is passed as the message sender, so receivers get the edited
                // instance.
                if (_nuova)
                    MessagingCenter.Send(Item, "AddPrimaNota");
                else
                    MessagingCenter.Send(Item, "EditPrimaNota");
                await Navigation.PopAsync();
            }
            
            // A separate if, not an else, but a sender can match at most one of the two toolbar
            // items.
            if (sender == elimina) {
                // The call returns true when the user picks "Rimuovi".
                bool rimuovi = await DisplayAlert("Rimozione", "Rimuovere l'oggetto selezionato?", "Rimuovi", "Annulla");
                if (rimuovi) {
                    MessagingCenter.Send(Item, "DeletePrimaNota");
                    await Navigation.PopAsync();
                }
            }
        }
        
        /// <summary>
        /// Builds a new list from AppManager.Conti.Items on every read.
        /// </summary>
        public List<Conto> ContiId {
            get {
                return AppManager.Conti.Items.ToList();
            }
        }
        
        /// <summary>
        /// The handler is subscribed before the picker page is pushed so its selection is caught,
        /// and it unsubscribes itself first, making it fire at most once.
        /// </summary>
        private async void Fornitore_Clicked(object sender, EventArgs e) {
            if (Item.IsCliente) {
                MessagingCenter.Subscribe<Cliente>(this, "SelectCliente", (select) => {
                    MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
                    // The selection is ignored if this page has already left the navigation stack.
                    if (!Navigation.NavigationStack.Contains(this)) return;
                    if (select != null) {
                        Item.Fornitore = select;
                        // Raising the change for the whole Item makes every binding on it read its
                        // values again.
                        OnPropertyChanged("Item");
                    }
                });
                await Navigation.PushAsync(new ClientiPage(true));
            }
            else {
                MessagingCenter.Subscribe<Fornitore>(this, "SelectFornitore", (select) => {
                    MessagingCenter.Unsubscribe<Fornitore>(this, "SelectFornitore");
                    if (!Navigation.NavigationStack.Contains(this)) return;
                    if (select != null) {
                        Item.Fornitore = select;
                        OnPropertyChanged("Item");
                    }
                });
                await Navigation.PushAsync(new FornitoriPage(true));
            }
        }
        
        private void Switch_Toggled(object sender, EventArgs e) {
        }
        
        /// <summary>
        /// Removes both selection subscriptions, covering a picker that was closed without sending
        /// anything.
        /// </summary>
        public void CleanUp() {
            MessagingCenter.Unsubscribe<Cliente>(this, "SelectCliente");
            MessagingCenter.Unsubscribe<Fornitore>(this, "SelectFornitore");
        }
        
        /// <summary>
        /// The sender checks in ToolbarItem_Clicked depend on save and elimina being resolved here
        /// by name.
        /// </summary>
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::MelleZo.Views.NewNotaPage));
            save = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ToolbarItem>(this, "save");
            elimina = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ToolbarItem>(this, "elimina");
            entry_fornitore = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "entry_fornitore");
        }
    }
}

#pragma warning restore 1591
