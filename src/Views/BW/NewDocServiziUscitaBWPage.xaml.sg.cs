/*
 * Partial half of the page class that holds one field for each named XAML element.
 * __InitComponentRuntime loads the XAML and then fills each field by looking its name up in the
 * page.
 */
namespace MelleZo.Views.BW {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\BW\\NewDocServiziUscitaBWPage.xaml")]
    public partial class NewDocServiziUscitaBWPage : ContentPage, ICleanUp {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ToolbarItem print;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ToolbarItem save;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Entry entry_fornitore;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button infos;
        
        /// <summary>
        /// The referrer picker that the constructors fill with the "Nessuno" placeholder followed
        /// by the entities.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Picker segnalato;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ListView ServiziListView;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.StackLayout marca_stack;
        
        /// <summary>
        /// The fields can only be found by name after LoadFromXaml has built the element tree, so
        /// the load must come first.
        /// </summary>
        private void __InitComponentRuntime() {
            this.LoadFromXaml(typeof(NewDocServiziUscitaBWPage));
            // Each lookup string must match the x:Name in the XAML, or the field will not be bound
            // to its element.
            print = this.FindByName<global::Xamarin.Forms.ToolbarItem>("print");
            save = this.FindByName<global::Xamarin.Forms.ToolbarItem>("save");
            entry_fornitore = this.FindByName<global::Xamarin.Forms.Entry>("entry_fornitore");
            infos = this.FindByName<global::Xamarin.Forms.Button>("infos");
            segnalato = this.FindByName<global::Xamarin.Forms.Picker>("segnalato");
            ServiziListView = this.FindByName<global::Xamarin.Forms.ListView>("ServiziListView");
            marca_stack = this.FindByName<global::Xamarin.Forms.StackLayout>("marca_stack");
        }
    }
}
