/*
 * Code-behind for a tyre filter form where each remove-button handler clears one drop-down's
 * selection by setting its SelectedIndex to -1, leaving the other filters untouched.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    public partial class TyresFilterView
    {
        public TyresFilterView()
        {
            // This builds the XAML-declared controls, so the dd fields the handlers reset are set
            // only after this call.
            InitializeComponent();
        }

        void BtnRemoveSize_Clicked(object sender, EventArgs e)
        {
            ddSize.SelectedIndex = -1;
        }

        void BtnRemoveMake_Clicked(object sender, EventArgs e)
        {
            ddMake.SelectedIndex = -1;
        }

        void BtnRemovePattern_Clicked(object sender, EventArgs e)
        {
            ddPattern.SelectedIndex = -1;
        }

        void BtnRemoveVehicle_Clicked(object sender, EventArgs e)
        {
            ddVehicle.SelectedIndex = -1;
        }

        void BtnRemoveSite_Clicked(object sender, EventArgs e)
        {
            ddSite.SelectedIndex = -1;
        }
    }
}
