/*
 * Slide-out menu for tyre search filters, where each of five remove-button handlers clears one
 * selection control by setting its index to -1.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SlideOverKit;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TyreSearchFilter : SlideMenuView
    {
        public TyreSearchFilter()
        {
            // Builds the XAML-declared controls, including the selection fields the handlers below
            // reset.
            InitializeComponent();
        }

        private void BtnRemoveSize_Clicked(object sender, EventArgs e)
        {
            // An index of -1 means nothing is selected, so the size filter is cleared.
            ddSize.SelectedIndex = -1;
        }

        private void BtnRemoveMake_Clicked(object sender, EventArgs e)
        {
            ddMake.SelectedIndex = -1;
        }

        private void BtnRemovePattern_Clicked(object sender, EventArgs e)
        {
            ddPattern.SelectedIndex = -1;
        }

        private void BtnRemoveVehicle_Clicked(object sender, EventArgs e)
        {
            ddVehicle.SelectedIndex = -1;
        }

        private void BtnRemoveSite_Clicked(object sender, EventArgs e)
        {
            // Only the site selection is cleared; the other filters keep their values.
            ddSite.SelectedIndex = -1;
        }
    }
}
