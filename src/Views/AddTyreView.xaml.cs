/*
 * Code-behind for a Xamarin.Forms page whose layout comes from XAML compiled at build time; it
 * adds no behavior.
 */
using GarroVia.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddTyreView : ContentPage
    {
        public AddTyreView()
        {
            // Builds the controls declared in the XAML; named elements are unset until this runs.
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
