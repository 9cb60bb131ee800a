/*
 * A XAML-compiled Xamarin.Forms page that runs its SiteViewModel's OnRefresh command each time it
 * appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteView : ContentPage
    {
        public SiteView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // If the binding context is null or not a SiteViewModel, the cast yields null and no
            // refresh runs.
            base.OnAppearing();
            (this.BindingContext as ViewModels.SiteViewModel)?.OnRefresh.Execute(null);
        }
    }
}
