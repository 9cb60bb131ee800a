/*
 * A slide-over menu view built from compiled XAML, whose button handler clears the site type
 * selection.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SitesFilterView : SlideOverKit.SlideMenuView
    {
        public SitesFilterView()
        {
            InitializeComponent();
        }

        void BtnRemoveSiteType_Clicked(object sender, EventArgs e)
        {
            // An index of -1 means no item is selected.
            ddSiteType.SelectedIndex = -1;
        }
    }
}
