/*
 * Shows a list of categories and lets the user filter, edit, delete and, in selection mode, pick
 * categories to hand back to the caller. The constructor shows a waiting view and starts LoadCat.
 * LoadCat reloads the categories from AppManager, builds a search bar and list, wires the row and
 * delete events, then replaces the page content. Selecting a row opens an editor page built by
 * ModificaCategoria; saving or deleting ends by running LoadCat again, so the whole list UI is
 * rebuilt each time. The two cell templates share static RequestDelete events, which LoadCat
 * clears before it subscribes again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelleZo.Models;
using MelleZo.Models.Listino;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelleZo.Views.Listino
{
    /// <summary>
    /// Category list page; its behaviour and layout depend on the two constructor arguments.
    /// </summary>
    public class CategoriePage : ContentPage
    {
        /// <summary>
        /// When true, rows use ColorSelectTemplate and the list sits in a grid with Ok and Refresh
        /// buttons; when false, rows use ColorTemplate and the bare list is the content.
        /// </summary>
        private bool _select;
        /// <summary>
        /// Categories to show as already checked; they are matched to the loaded items by Name, not
        /// by Id, so a Name with no loaded match is ignored.
        /// </summary>
        private List<Categoria> _attivi = null;
        /// <summary>
        /// Raised by the Ok button with the items whose Attivo flag was set; their flags are reset
        /// to false before the event is raised.
        /// </summary>
        public event EventHandler<List<Categoria>> SetCategorie;
        /// <summary>
        /// LoadCat is async void and is not awaited, so the constructor returns while the
        /// placeholder is showing; Content is replaced only when loading ends.
        /// </summary>
        public CategoriePage(bool select = false, List<Categoria> attivi = null)
        {
            _select = select;
            _attivi = attivi;           
            Content = (View)Estensioni.CreateAwaiter("Aggiornamento delle categorie in corso");
            LoadCat();           
        }

        /// <summary>
        /// Rebuilds the whole page UI from freshly loaded data; it is called from the constructor,
        /// after each delete and after each save.
        /// </summary>
        private async void LoadCat()
        {            
            // RequestDelete is static and is subscribed again below on every run, so without this
            // reset each reload would add one more handler and one tap on Cancella would delete
            // and reload several times; it also drops any handler attached elsewhere.
            ColorTemplate.ClearEditEvent();
            ColorSelectTemplate.ClearEditEvent();
            // Awaited so that GetItems below reads the reloaded items rather than stale ones.
            await AppManager.Categorie.Load(true);

            SearchBar sb = new() { Placeholder = "Filtra...", FontSize = 22 };
            List<Categoria> _categorie = AppManager.Categorie.GetItems();
            if (_attivi != null)
                foreach (Categoria item in _attivi)
                {
                    // Find returns only the first match, so if two loaded items share a Name only
                    // the first is marked; e.g. "Frutta" in _attivi turns on the checkmark of the
                    // first loaded "Frutta".
                    Categoria attivo = _categorie.Find(o => o.Name == item.Name);
                    if (attivo != null)
                        attivo.Attivo = true;
                }
            ListView lv_content = new ListView()
            {
                HasUnevenRows = true,
                ItemTemplate = _select ? new DataTemplate(typeof(ColorSelectTemplate)) : new DataTemplate(typeof(ColorTemplate)),
                ItemsSource = _categorie                
            };
            // Case-insensitive substring filter over the full list; typing "fr" keeps "Frutta" and
            // "FRESCHI", and empty text keeps everything because every string contains "". The
            // filtered list holds the same objects, so Attivo flags survive filtering, and Ok
            // reads _categorie, not the filtered list.
            sb.TextChanged += (sender, e) =>
            {
                String fi = sb.Text.ToLower();
                List<Categoria> items = _categorie.FindAll(o => o.Name.ToLower().Contains(fi));
                lv_content.ItemsSource = items;
            };
            // On iOS a 40-unit top margin is added; other platforms get none.
            StackLayout list = new()
            {
                Padding = 5,
                Margin = Device.RuntimePlatform == Device.iOS ? new(0, 40, 0, 0) : new(0),
                Spacing = 5,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    sb,
                    lv_content                    
                  }
            };
            // The tap handler clears the selection after ItemSelected has run, so the same row can
            // be selected again later.
            lv_content.ItemTapped += Lv_content_ItemTapped;
            
                // Opens the editor in both modes; clearing the selection in the tap handler fires
                // this again with null, which the check below skips.
                lv_content.ItemSelected += async (sender, e) =>
                {
                    Categoria item = e.SelectedItem as Categoria;
                    if (item != null)
                    {
                        await ModificaCategoria(item);
                    }
                };
            // The sender is the row's Categoria, passed by the template's context menu. LoadCat in
            // the finally runs in every case, even on an early return or after the error alert, so
            // the list always reflects the store.
            ColorTemplate.RequestDelete += async (sse, ees) => {
                try
                {
                    try
                    {
                        Categoria item = sse as Categoria;
                        if (item == null)
                            return;
                        await AppManager.Categorie.DataStore.DeleteItemAsync(item.Id);
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Errore durante l'eliminazione", ex.Message, "OK");
                    }
                }
                finally
                {
                    LoadCat();
                }
            };
            // Same delete flow for the selection-mode template; only one of the two templates is
            // in use on a given run, but both handlers are attached.
            ColorSelectTemplate.RequestDelete += async (ss, ee) => {
                try
                {
                    try
                    {
                        Categoria item = ss as Categoria;
                        if (item == null)
                            return;
                        await AppManager.Categorie.DataStore.DeleteItemAsync(item.Id);
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Errore durante l'eliminazione", ex.Message, "OK");
                    }
                }
                finally
                {
                    LoadCat();
                }
            };
            if (_select)
            {
                Button bt = new() { Text = "Ok", BorderWidth = 0.5, BackgroundColor = Color.FromRgb(50, 100, 60), TextColor = Color.FromRgb(242, 242, 255), BorderRadius = 25, Margin=4 };                
                // Collects the checked items from the full list, clears their flags, returns them
                // through SetCategorie and then closes the page.
                bt.Clicked += async (sender, e) =>
                { 
                    List<Categoria> attivi = _categorie.FindAll(o => o.Attivo);
                    foreach (Categoria item in attivi)
                        item.Attivo = false;                    
                    SetCategorie?.Invoke(this, attivi);
                    await Navigation.PopAsync();
                };
                Button dorefresh = new() { Text = "Refresh", BorderWidth = 0.5, BackgroundColor = Color.BlueViolet, TextColor = Color.FromRgb(242, 242, 255), BorderRadius = 25, Margin = 4 };

                RefreshView content = new RefreshView()
                {
                    Content = list
                };
                // Row 0 takes all the space left after the fixed 60-unit button row; columns split
                // 5:3, so with the 280 width request and 5 spacing the Ok column is about 275·5/8
                // ≈ 172 and Refresh about 103. The list spans both columns (left 0, right 2, top
                // 0, bottom 1).
                Grid grid = new Grid()
                {
                    RowSpacing = 5,
                    ColumnSpacing = 5,
                    Padding = 0,
                    WidthRequest = 280,                    
                    RowDefinitions = new RowDefinitionCollection()
                    {
                        new RowDefinition() {Height=new GridLength(1.0, GridUnitType.Star) },
                        new RowDefinition() {Height= 60 }
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection()
                    {
                        new ColumnDefinition() {Width=new GridLength(5.0, GridUnitType.Star) },
                        new ColumnDefinition() {Width=new GridLength(3.0, GridUnitType.Star) }
                    },
                    Children =
                    {
                        { content, 0, 2, 0, 1 },
                        { bt, 0, 1 },
                        { dorefresh, 1, 1 }                        
                    }
                };
                // Wrapped in a vertical ScrollView with the scroll bar always shown.
                ScrollView scroll = new ScrollView()
                {
                    Orientation = ScrollOrientation.Vertical,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Always,                    
                    Content = grid 
                };
                this.Title = "Categorie";
                StackLayout si = new StackLayout()
                {
                    Children =
                    {
                        scroll
                    }
                };
                Content = si;
            }
            else
                Content = list;
        }

        /// <summary>
        /// Clears the selection after a tap; ItemSelected then fires with null and is skipped
        /// there.
        /// </summary>
        private void Lv_content_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null) return; // has been set to null, do not 'process' tapped event
            ((ListView)sender).SelectedItem = null;
        }
        /// <summary>
        /// Builds and pushes an editor page for one category; a null argument edits a new
        /// Categoria. The Save button decides between add and update and then reloads this page.
        /// </summary>
        private async Task ModificaCategoria(Categoria profi)
        {
            if (profi == null)
                profi = new Categoria();
            // An existing category has a non-empty Id; only then is the Cancella button made
            // visible.
            bool dodel = !string.IsNullOrEmpty(profi.Id);

            // Only the black and white entries are offered; s_color is the same list instance as
            // b_color, so both colour lists show the same items.
            List<NamedColor> b_color = NamedColor.FullList.FindAll(o => o.Color == NamedColor.Black || o.Color == NamedColor.White);
            List<NamedColor> s_color = b_color;

            // The priority field is filled near the end, after the page is built.
            Entry nome = new Entry() { Placeholder = "Nome:", Text = profi.Name };
            Entry prio = new Entry() { HorizontalTextAlignment = TextAlignment.End, Placeholder = "Priorità:", Keyboard = Keyboard.Numeric };
            // Only the name and priority sections are built here; the colour and button sections
            // are appended below through table_content.
            ContentPage profiDetail = new ContentPage
            {                
                Title = "Categoria",                
                Content = new ScrollView()
                {
                    Padding=20,
                    Content = new TableView()
                    {
                        BackgroundColor = Color.FromRgb(227, 237, 247),                        
                        Root = new TableRoot()
                        {
                            new TableSection()
                            {
                                Title = "Nome e prorità visualizzazione",
                                TextColor = Color.FromRgb(35,35,35)
                            },
                            new TableSection()
                            {                                
                                new ViewCell()
                                {                            
                                    View = nome
                                },
                                    new ViewCell()
                                    {
                                        View = prio
                                    }
                            }
                        }
                    }
                }
            };
            // These casts read the TableRoot back out of the nesting built above and hold only
            // while the page keeps that exact ScrollView → TableView shape.
            TableView tv_content = (TableView)((ScrollView)profiDetail.Content).Content;
            TableRoot table_content = (TableRoot)tv_content.Root;

            StackLayout template = new StackLayout()
            {
                Orientation = StackOrientation.Vertical                
            };
            Label label = new Label() { 
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor=Color.Black
            };
            // Preview colour built from VisibleColor with alpha forced to 1, so the preview is
            // always opaque.
            NamedColor na = new NamedColor() { Color = Color.FromRgba(profi.VisibleColor.R, profi.VisibleColor.G, profi.VisibleColor.B, 1)  };
            label.SetBinding(Label.BackgroundColorProperty, new Binding("Color"));
            label.SetBinding(Label.TextProperty, "Name");
            label.BindingContext = na;
            template.Children.Add(label);

            // lcol chooses the background colour and fcol the text colour, as applied in the Save
            // handler.
            ListView lcol = new ListView        { BackgroundColor = Color.FromRgb(247, 237, 227), HasUnevenRows = true, ItemTemplate = new DataTemplate(typeof(ColorSelectTemplate)), ItemsSource = b_color };
            ListView fcol = new ListView { BackgroundColor = Color.FromRgb(247, 237, 227), HasUnevenRows = true, ItemTemplate = new DataTemplate(typeof(ColorSelectTemplate)), ItemsSource = s_color   };
            table_content.Add(new TableSection()
            {
                Title = "Colore",
                TextColor = Color.FromRgb(35, 35, 35)
            });
            table_content.Add(new TableSection()
            {
                new ViewCell()
                {  
                    View = template
                },
                new ViewCell() {
                    View = new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        Margin = new Thickness(0, 20, 0, 20),
                        Children = 
                        { 
                            new Image() { Source = Device.RuntimePlatform == Device.iOS ? "down.png" : "down_android.png", WidthRequest = 20, HorizontalOptions = LayoutOptions.StartAndExpand},
                            new Label() { Text = "Nelle due liste seguenti puoi cambiare il colore", HorizontalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center },
                            new Image() { Source = Device.RuntimePlatform == Device.iOS ? "down.png" : "down_android.png", WidthRequest = 20, HorizontalOptions = LayoutOptions.EndAndExpand }
                        }
                    }
                }
            });            
            // The template variable is reused; each new StackLayout goes into its own section, and
            // the ones added earlier stay where they are.
            template = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,     
                Children = { lcol }
            };

            table_content.Add(new TableSection()
            {
                new ViewCell()
                {
                    View = template
                }
            });
            
            template = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,     
                Children = { fcol }
            };
            table_content.Add(new TableSection()
            {
                 new ViewCell()
                {
                    View =  template
                }
            });               

            // Preselects the current colours by equality; a colour that is neither black nor white
            // matches nothing, the list has no selection, and saving leaves that colour unchanged.
            lcol.SelectedItem = b_color.Find(o => o.Color == profi.Color);
            fcol.SelectedItem = s_color.Find(o => o.Color == profi.ForeColor);
            Button salva = new Button()
            {
                Text = "Salva",
                BorderColor=Color.Blue, 
                BorderWidth=0.5,
                BackgroundColor = Color.FromRgb(50, 100, 60), 
                TextColor = Color.FromRgb(242, 242, 255), 
                BorderRadius = 25
            };
            // Copies the form into the category: the name as typed, the priority only when it
            // parses (e.g. "12" gives 12, while "abc" or empty keeps the old value) and each
            // colour component by component only when a row is selected.
            salva.Clicked += async (ss, ee) =>
            {
                profi.Name = nome.Text;
                if (int.TryParse(prio.Text, out int priorita))
                    profi.Priorita = priorita;
                NamedColor ncol = lcol.SelectedItem as NamedColor;
                if (ncol != null)
                {
                    profi.A = ncol.Color.A;
                    profi.R = ncol.Color.R;
                    profi.G = ncol.Color.G;
                    profi.B = ncol.Color.B;
                }
                ncol = fcol.SelectedItem as NamedColor;
                if (ncol != null)
                {
                    profi.ForeA = ncol.Color.A;
                    profi.ForeR = ncol.Color.R;
                    profi.ForeG = ncol.Color.G;
                    profi.ForeB = ncol.Color.B;
                }

                try
                {
                    try
                    {
                        // A category is updated when its Id is already among the loaded items and
                        // added otherwise, as with a new Categoria that has no Id yet.
                        if (AppManager.Categorie.GetItem(profi.Id) != null)
                            await AppManager.Categorie.DataStore.UpdateItemAsync(profi, null);
                        else
                            await AppManager.Categorie.DataStore.AddItemAsync(profi, null);
                    }
                    catch(Exception aa)
                    {
                        await DisplayAlert("Errore durante il salvataggio", aa.Message, "OK");
                    }
                }
                finally
                {
                    // Runs even after a failed save, once the alert is closed: it closes the
                    // editor, shows the placeholder and rebuilds the list from the store.
                    await Navigation.PopAsync();
                    Content = (View)Estensioni.CreateAwaiter("Aggiornamento delle categorie in corso");
                    LoadCat();
                }
            };
            template = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    salva
                }
            };
            // The delete button is added only for categories not in use, and it is shown only for
            // ones that already exist.
            if (!profi.IsInUse)
                template.Children.Add(new Button()
                { 
                    Text = "Cancella", 
                    HorizontalOptions = LayoutOptions.Center, 
                    BackgroundColor = Color.FromRgb(250, 50, 70), 
                    TextColor = Color.FromRgb(242, 242, 255), 
                    BorderRadius = 25,                    
                    BorderColor = Color.Blue, 
                    BorderWidth = 0.5,
                    IsVisible = dodel
                });

            table_content.Add(new TableSection()
            {
                new ViewCell()
                {
                    View = template
                }
            });            
            // Shows the current priority in the field; a new category shows its default value.
            prio.Text = profi.Priorita.ToString();
           
            await Navigation.PushAsync(profiDetail);
        }
    }
    /// <summary>
    /// List cell showing the item's Name on a background of its Color, with a checkmark image that
    /// is visible while the item's Attivo is true; a Cancella context action raises the shared
    /// delete event.
    /// </summary>
    public class ColorSelectTemplate : ViewCell
    {
        /// <summary>
        /// Static, so a single subscription in LoadCat serves every row; ClearEditEvent drops all
        /// subscribers.
        /// </summary>
        public static event EventHandler RequestDelete;
        public static void ClearEditEvent()
        {
            RequestDelete = null;
        }

        public ColorSelectTemplate()
        {
            //One Cell is just a Label the other is an Image.
            //Labels Color is bound to the color.
            StackLayout cellWrapper = new StackLayout();
            StackLayout horizontalLayout = new StackLayout();
            Label label = new Label();            
            Image image = new Image();

            label.SetBinding(Label.BackgroundColorProperty, new Binding("Color"));
            label.SetBinding(Label.TextProperty, "Name");
            // Android and other platforms use different image resource names for the checkmark.
            if (Device.RuntimePlatform == Device.Android)
                image.Source = "ic_action_done";
            else
                image.Source = "done";
            image.WidthRequest = 20;
            image.VerticalOptions = LayoutOptions.Center;
            image.SetBinding(Image.IsVisibleProperty, "Attivo");

            MenuItem menuCanc = new MenuItem { Text = "Cancella", IsDestructive = true };
            
            menuCanc.Clicked += (sender, e) =>
            {
                MenuItem menuItem = (MenuItem)sender;
                // Context actions take the cell's binding context, so the sender passed on is the
                // row's data item.
                RequestDelete?.Invoke(menuItem.BindingContext, new System.EventArgs());
            };

            ContextActions.Add(menuCanc);
            label.HorizontalTextAlignment = TextAlignment.Center;
            label.HorizontalOptions = LayoutOptions.FillAndExpand;
            label.VerticalTextAlignment = TextAlignment.Center;
            label.VerticalOptions = LayoutOptions.FillAndExpand;
            label.Margin = 20;

            horizontalLayout.Orientation = StackOrientation.Horizontal;
            horizontalLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            horizontalLayout.VerticalOptions = LayoutOptions.StartAndExpand;
            horizontalLayout.Children.Add(image);
            // The label is wrapped in an expanding ContentView so that it fills the width beside
            // the fixed 20-unit image.
            horizontalLayout.Children.Add(new ContentView() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, Content = label });

            cellWrapper.Children.Add(horizontalLayout);
            View = cellWrapper;
        }        
    }

    /// <summary>
    /// List cell showing Name with its Color as background and its ForeColor as text; a Cancella
    /// context action raises its own static delete event, separate from the one in
    /// ColorSelectTemplate.
    /// </summary>
    public class ColorTemplate : ViewCell
    {
        public static event EventHandler RequestDelete;
        public static void ClearEditEvent()
        {
            RequestDelete = null;
        }
        public ColorTemplate()
        {
            //Labels Color is bound to the color.

            StackLayout horizontalLayout = new StackLayout();

            Label label = new Label();
            Image image = new Image();

            label.SetBinding(Label.BackgroundColorProperty, new Binding("Color"));
            // Text colour comes from the item's ForeColor, so the editor's second colour list
            // takes effect here.
            label.SetBinding(Label.TextColorProperty, new Binding("ForeColor"));
            label.SetBinding(Label.TextProperty, "Name");
            image.Source = "rfidw.png";
            image.WidthRequest = 20;
            image.HorizontalOptions = LayoutOptions.Start;
            image.SetBinding(Image.IsVisibleProperty, "HasRfid");

            MenuItem menuCanc = new MenuItem { Text = "Cancella", IsDestructive = true };

            menuCanc.Clicked += (sender, e) =>
            {
                MenuItem menuItem = (MenuItem)sender;
                RequestDelete?.Invoke(menuItem.BindingContext, new System.EventArgs());
            };

            ContextActions.Add(menuCanc);
            
            label.HorizontalTextAlignment = TextAlignment.Center;
            label.HorizontalOptions = LayoutOptions.FillAndExpand;
            label.VerticalTextAlignment = TextAlignment.Center;
            label.VerticalOptions = LayoutOptions.FillAndExpand;
            label.Margin = 20;
            
            
            // Only the label is added to the layout, and it fills the whole cell.
            horizontalLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            horizontalLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            horizontalLayout.Children.Add(label);

            View = horizontalLayout;
        }
    }
}
