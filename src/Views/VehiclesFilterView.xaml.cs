/*
 * Code-behind for a slide-over filter panel whose two click handlers clear the fleet and vehicle
 * category selections.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehiclesFilterView : SlideOverKit.SlideMenuView
    {
        public VehiclesFilterView()
        {
            // Builds the XAML-declared controls, including the dropdowns the handlers reset.
            InitializeComponent();
        }

        private void BtnRemoveFleet_Clicked(object sender, EventArgs e)
        {
            // Index -1 leaves no item selected.
            ddFleet.SelectedIndex = -1;
        }

        private void BtnRemoveVehicleCategory_Clicked(object sender, EventArgs e)
        {
            ddVehicleCategory.SelectedIndex = -1;
        }
    }
}
