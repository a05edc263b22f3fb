#pragma warning disable 1591

namespace MelleZo.Views {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\PagamentiPage.xaml")]
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PagamentiPage : Xamarin.Forms.ContentPage {
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.ToolbarItem print;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.ToolbarItem nuovo;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.ToolbarItem aggiorna;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.SearchBar searchbar1;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.DatePicker datadal;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.DatePicker datala;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.Button oggi;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.Button ieri;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.Button mese;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.Button anno;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.ActivityIndicator indicatore;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.ListView NoteListView;
        
        private void __InitComponentRuntime() {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(PagamentiPage));
            print = this.FindByName<Xamarin.Forms.ToolbarItem>("print");
            nuovo = this.FindByName<Xamarin.Forms.ToolbarItem>("nuovo");
            aggiorna = this.FindByName<Xamarin.Forms.ToolbarItem>("aggiorna");
            searchbar1 = this.FindByName<Xamarin.Forms.SearchBar>("searchbar1");
            datadal = this.FindByName<Xamarin.Forms.DatePicker>("datadal");
            datala = this.FindByName<Xamarin.Forms.DatePicker>("datala");
            oggi = this.FindByName<Xamarin.Forms.Button>("oggi");
            ieri = this.FindByName<Xamarin.Forms.Button>("ieri");
            mese = this.FindByName<Xamarin.Forms.Button>("mese");
            anno = this.FindByName<Xamarin.Forms.Button>("anno");
            indicatore = this.FindByName<Xamarin.Forms.ActivityIndicator>("indicatore");
            NoteListView = this.FindByName<Xamarin.Forms.ListView>("NoteListView");
        }
    }
}
