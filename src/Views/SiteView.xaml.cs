namespace GarroVia.Core.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SiteView : global::Xamarin.Forms.ContentPage {
        
        
        public SiteView() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Refreshes on every appearance, so the summary reloads after returning from another page.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (this.BindingContext as ViewModels.SiteViewModel)?.OnRefresh.Execute(null);
        }
    }
}
