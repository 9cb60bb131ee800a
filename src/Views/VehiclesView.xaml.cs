/*
 * Code-behind for a Xamarin.Forms page that lists vehicles and has a slide-over filter panel. The
 * constructor installs the panel, lets a "Filter" message from VehiclesViewModel toggle it, and
 * asks the view model for more items when the list's last row appears. The panel gets the page's
 * binding context, so both use one view model.
 */
using System;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.ViewModels;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehiclesView : MenuContainerPage
    {
        /// <summary>
        /// Created once and reused as SlideMenu for the page's lifetime.
        /// </summary>
        private VehiclesFilterView _filtersView = new VehiclesFilterView();

        public VehiclesView()
        {
            InitializeComponent();
            SlideMenu = _filtersView;

            MessagingCenter.Subscribe<VehiclesViewModel>(this, "Filter", sender => Filter());
            lvVehicles.ItemAppearing += LvVehicles_ItemAppearing;
        }

        private void LvVehicles_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var ctx = BindingContext as VehiclesViewModel;

            var item = e.Item as VehicleOverview;

            var currentIndex = ctx.DisplayVehicles.IndexOf(item);

            // Only the final row triggers paging: with 20 items, index 19 calls LoadNext.
            if (ctx.DisplayVehicles.Count - 1 == currentIndex)
            {
                ctx.LoadNext();
            }
        }

        private void lvVehicles_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection fires this handler again with null, which just re-clears it.
            lvVehicles.SelectedItem = null;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Keeps the filter panel on the same view model as the page.
            _filtersView.BindingContext = BindingContext;
        }

        private void OnFilterChanged(object sender, EventArgs e)
        {
            Filter();
        }

        private void Filter()
        {
            // Toggles the panel, so the same filter action both opens and closes it.
            if (SlideMenu.IsShown)
            {
                HideMenuAction?.Invoke();
            }
            else
            {

                ShowMenuAction?.Invoke();
            }
        }
    }
}
