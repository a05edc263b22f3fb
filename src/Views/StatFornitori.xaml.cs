#pragma warning disable CS0105
using MelleZo;
using MelleZo.Converters;
using MelleZo.ViewModels;
using MelleZo.Views;
using MelleZo.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace MelleZo.Views {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("C:\\Users\\devuser\\source\\repos\\MelleZo\\MelleZo\\MelleZo\\Views\\StatFornitori.xam" +
        "l")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class StatFornitori : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ToolbarItem print;
        
        /// <summary>
        /// Start of the range handed to the statistics query; read back from the picker in every
        /// handler instead of being cached.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.DatePicker datadal;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.DatePicker datala;
        
        /// <summary>
        /// Its IsToggled value is the third argument of the query on reloads from the pickers or
        /// the toggle; the constructor passes false directly.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Switch tuttiswitch;
        
        /// <summary>
        /// Its text is matched case-insensitively as a substring of each supplier name by Filter.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.SearchBar searchbar1;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ActivityIndicator indicatore;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ListView ItemsListView;
        
        /// <summary>
        /// First of six footer labels: quantity totals use the n0 format and money totals use the
        /// currency format of the current culture.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Label caricatolab;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Label vendutolab;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Label saldolab;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Label costolab;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Label ricavolab;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Label saldo2lab;

        /// <summary>
        /// The last loaded, unfiltered list, replaced wholesale on every reload and never modified
        /// by filtering; it must be non-null when SearchBar_TextChanged runs, because ToList and
        /// Sum would throw on null.
        /// </summary>
        public List<StatFornitore> Items { get; set; }

        
        public StatFornitori() {
            this.InitializeComponent();
            // Cells are created on demand by CreateItemCell rather than from a XAML template.
            this.ItemsListView.ItemTemplate = new DataTemplate(CreateItemCell);
            // The default range runs from 1 January 2018 to today, with the switch flag passed as
            // false.
            var datadal = new DateTime(2018, 1, 1);
            var datala = DateTime.Today;
            Items = AppManager.Magazzino.GetStatisticheFornitori(datadal, datala, false);
            this.datadal.Date = datadal;
            this.datala.Date = datala;
            this.AddCommonToolbar();
            // Subscribing only after the Date assignments above keeps those programmatic changes
            // from raising DateSelected and running a second query.
            this.datadal.DateSelected += Data_DateSelected;
            this.datala.DateSelected += Data_DateSelected;
            this.Title = "Statistiche fornitori";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Null arguments are harmless because the handler reads searchbar1 directly; coming
            // back from the detail page reapplies the current filter and totals without querying
            // again.
            SearchBar_TextChanged(null, null);
        }

        /// <summary>
        /// Handles both pickers by rereading both dates; nothing checks that the start precedes the
        /// end, so the pair goes to the query as selected.
        /// </summary>
        void Data_DateSelected(object sender, DateChangedEventArgs e)
        {
            var datadal = this.datadal.Date;
            var datala = this.datala.Date;
            Items = AppManager.Magazzino.GetStatisticheFornitori(datadal, datala, tuttiswitch.IsToggled);
            SearchBar_TextChanged(null, null);
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e) {
            // Null or empty text shows everything; any other text is delegated to Filter, which
            // can therefore assume a non-empty filter.
            if (string.IsNullOrEmpty(this.searchbar1.Text))
                {
                    // ToList hands the ListView a new list instance, so a reassignment is seen
                    // even if Items itself did not change.
                    this.ItemsListView.ItemsSource = Items.ToList();

                var costo = Items.Sum(o => o.Costo);
                var ricavo = Items.Sum(o => o.Ricavo);
                var caricato = Items.Sum(o => o.Caricato);
                var venduto = Items.Sum(o => o.Venduto);
                caricatolab.Text = caricato.ToString("n0");
                vendutolab.Text = venduto.ToString("n0");
                // Quantity balance is sold minus loaded: loaded 120 + 80 = 200 and sold 150 gives
                // -50.
                saldolab.Text = (venduto - caricato).ToString("n0");
                costolab.Text = costo.ToString("c");
                ricavolab.Text = ricavo.ToString("c");
                saldo2lab.Text = (ricavo-costo).ToString("c");
            }
            else
            {
                Filter();
            }
        }

        /// <summary>
        /// Rebuilds the visible list and the same six totals as SearchBar_TextChanged, but only
        /// over suppliers whose name contains the search text.
        /// </summary>
        void Filter() {
            var f = searchbar1.Text.ToLower();
            // Null names become empty strings, and since the filter text is non-empty here they
            // never match; "ros" matches "ROSSI" because both sides are lowercased. The query is
            // deferred, so ToList and each of the four sums below re-run it over Items.
            var fornitori = Items.Where(o => (o.FornitoreName??"").ToLower().Contains(f));
            this.ItemsListView.ItemsSource = fornitori.ToList();
            var costo = fornitori.Sum(o => o.Costo);
            var ricavo = fornitori.Sum(o => o.Ricavo);
            var caricato = fornitori.Sum(o => o.Caricato);
            var venduto = fornitori.Sum(o => o.Venduto);
            caricatolab.Text = caricato.ToString("n0");
            vendutolab.Text = venduto.ToString("n0");
            saldolab.Text = (venduto - caricato).ToString("n0");
            costolab.Text = costo.ToString("c");
            ricavolab.Text = ricavo.ToString("c");
            saldo2lab.Text = (ricavo - costo).ToString("c");
        }


        void ToolbarItem_Clicked(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Dates are captured before the await. Clearing SelectedItem afterwards raises this event
        /// again with a null item, which the as-cast turns into a no-op. Clearing it also lets the
        /// same row be tapped again.
        /// </summary>
        async void ItemsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var datadal = this.datadal.Date;
            var datala = this.datala.Date;
            var form = e.SelectedItem as StatFornitore;
            if (form != null)
            {
                await this.Navigation.PushAsync(new StatFornitoreDettaglioPage(form, datadal, datala));
                ItemsListView.SelectedItem = null;
            }
        }

        /// <summary>
        /// Same reload as a date change, now including the new switch state.
        /// </summary>
        void tuttiswitch_Toggled(object sender, ToggledEventArgs e) {
            var datadal = this.datadal.Date;
            var datala = this.datala.Date;
            Items = AppManager.Magazzino.GetStatisticheFornitori(datadal, datala, tuttiswitch.IsToggled);
            SearchBar_TextChanged(null, null);
        }

        ViewCell CreateItemCell()
        {
            // Column layout: 0 is the supplier name at double star width, 1 to 3 are fixed 20-unit
            // alert strips, and 4 to 11 are eight equal star columns for the values.
            var grid = new Grid { ColumnSpacing = 5, Padding = new Thickness(5) };
            // The background binds to the whole item through the "invertiti" converter, with the
            // ListView as converter parameter; if the key is absent, FindResource yields null and
            // the binding has no converter.
            grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding(".", converter: FindResource("invertiti") as IValueConverter, converterParameter: this.ItemsListView));
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            for (int i = 0; i < 8; i++)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var fornitore = new Label { LineBreakMode = LineBreakMode.NoWrap };
            // Shows IdFornitore through the "fconv" converter, while filtering matches on
            // FornitoreName instead.
            fornitore.SetBinding(Label.TextProperty, new Binding("IdFornitore", converter: FindResource("fconv") as IValueConverter));
            grid.Children.Add(fornitore, 0, 0);

            AddAlertLabel(grid, "AlertMedia", Color.Violet, 1);
            AddAlertLabel(grid, "AlertUtilizzo", Color.Orange, 2);
            AddAlertLabel(grid, "AlertDeperimento", Color.Red, 3);

            // Row quantities use two decimals, while footer totals use none. The percent sign is
            // literal text after the number, so a Ricarico of 12.5 shows as "12.50%" with no
            // scaling.
            AddValueLabel(grid, "Caricato", "{0:n2}", 4);
            AddValueLabel(grid, "Venduto", "{0:n2}", 5);
            AddValueLabel(grid, "SaldoQ", "{0:n2}", 6);
            AddValueLabel(grid, "Costo", "{0:c}", 7);
            AddValueLabel(grid, "Ricavo", "{0:c}", 8);
            AddValueLabel(grid, "SaldoE", "{0:c}", 9);
            AddValueLabel(grid, "Ricarico", "{0:n2}%", 10);
            AddValueLabel(grid, "Margine", "{0:n2}%", 11);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// An empty label acting as a coloured strip, shown only while the bound alert property is
        /// true.
        /// </summary>
        void AddAlertLabel(Grid grid, string path, Color color, int column)
        {
            var label = new Label { BackgroundColor = color };
            label.SetBinding(VisualElement.IsVisibleProperty, new Binding(path));
            grid.Children.Add(label, column, 0);
        }

        /// <summary>
        /// Right-aligned, non-wrapping value label whose text is the bound property rendered
        /// through the given format string.
        /// </summary>
        void AddValueLabel(Grid grid, string path, string format, int column)
        {
            var label = new Label { LineBreakMode = LineBreakMode.NoWrap, HorizontalTextAlignment = TextAlignment.End };
            label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: format));
            grid.Children.Add(label, column, 0);
        }

        /// <summary>
        /// Page resources take precedence over application-wide resources; returns null when
        /// neither defines the key.
        /// </summary>
        object FindResource(string key)
        {
            object value;
            if (this.Resources != null && this.Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
        
        /// <summary>
        /// Loads this page's XAML, then binds each field to the element carrying the matching
        /// x:Name string, so renaming an element in XAML requires changing the string here too.
        /// </summary>
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(StatFornitori));
            print = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ToolbarItem>(this, "print");
            datadal = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.DatePicker>(this, "datadal");
            datala = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.DatePicker>(this, "datala");
            tuttiswitch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch>(this, "tuttiswitch");
            searchbar1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.SearchBar>(this, "searchbar1");
            indicatore = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ActivityIndicator>(this, "indicatore");
            ItemsListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "ItemsListView");
            caricatolab = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "caricatolab");
            vendutolab = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "vendutolab");
            saldolab = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "saldolab");
            costolab = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "costolab");
            ricavolab = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "ricavolab");
            saldo2lab = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "saldo2lab");
        }
    }
}
