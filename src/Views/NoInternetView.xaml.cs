/*
 * Code-behind for a Xamarin.Forms page that hides the navigation bar and ignores the hardware back
 * button.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoInternetView : ContentPage
    {
        public NoInternetView()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so navigation does not pop this
            // page.
            return true;
        }
    }
}
