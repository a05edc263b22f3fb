/*
 * About page bound to itself, so its XAML can read Versione.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    // Informazioni sul programma: nome e versione
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
            BindingContext = this;
        }

        /// <summary>
        /// Built from the version of the assembly that contains App.
        /// </summary>
        public string Versione => "Versione " + typeof(App).Assembly.GetName().Version;
    }
}
