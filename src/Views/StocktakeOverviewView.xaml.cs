/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StocktakeOverviewView : ContentPage
	{     
        public StocktakeOverviewView()
		{
			// Builds the controls declared in the page's XAML.
			InitializeComponent();
		}
	}
}
