/*
 * Code-behind for a slide-over menu panel whose layout comes entirely from compiled XAML.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FontAwesome;
using SlideOverKit;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionFilterView : SlideMenuView
    {
        public InspectionFilterView()
        {
            // Builds the XAML-declared controls; named element fields stay null until this runs.
            InitializeComponent();
        }
    }
}
