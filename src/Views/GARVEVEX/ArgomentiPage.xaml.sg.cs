/*
 * Generated half of the page that loads the XAML and stores the elements named salva, aggiungi and
 * ItemsListView in fields. The other half compares toolbar senders against these fields and
 * rebinds the list through them.
 */
namespace MelleZo.Views.GARVEVEX {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\GARVEVEX\\ArgomentiPage.xaml")]
    public partial class ArgomentiPage : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ToolbarItem salva;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ToolbarItem aggiungi;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ListView ItemsListView;
        
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ArgomentiPage));
            // Each field stays null until __InitComponentRuntime has loaded the XAML and looked up
            // its element by its x:Name.
            this.salva = this.FindByName<global::Xamarin.Forms.ToolbarItem>("salva");
            this.aggiungi = this.FindByName<global::Xamarin.Forms.ToolbarItem>("aggiungi");
            this.ItemsListView = this.FindByName<global::Xamarin.Forms.ListView>("ItemsListView");
        }
    }
}
