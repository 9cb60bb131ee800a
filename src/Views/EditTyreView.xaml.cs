/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML; the shown
 * constructor only loads it.
 */
using GarroVia.Core.ViewModels;
using GarroVia.Core.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditTyreView : ContentPage
    {

        public EditTyreView()
        {
            // Builds the controls declared in XAML, so named elements stay unset until this runs.
            InitializeComponent();
        }

    }
}
