/*
 * Search page code-behind that shows a vehicle list with a slide-out filter panel. It loads more
 * vehicles when the last row scrolls into view and hands tapped rows to the view model. The filter
 * panel opens or closes on a view-model "Filter" message or a filter-changed event.
 */
using Xamarin.Forms;

using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.ViewModels;

namespace GarroVia.Core.Views
{
    public partial class VehicleSearchView
    {
        VehiclesFilterView _filtersView = new VehiclesFilterView();

        public VehicleSearchView()
        {
            InitializeComponent();
            // The filter panel becomes the slide-out menu that Filter toggles.
            SlideMenu = _filtersView;

            MessagingCenter.Subscribe<VehicleSearchViewModel>(this, "Filter", (sender) =>
            {
                Filter();
            });

            lvVehicles.ItemAppearing += LvVehicles_ItemAppearing;

        }

        private async void LvVehicles_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var vm = (BindingContext as VehicleSearchViewModel);
            var item = e.Item as VehicleOverview;

            var index = vm.DisplayVehicles.IndexOf(item);

            // Only the last row triggers paging: with 20 rows, index 19 calls LoadNext.
            if ((vm.DisplayVehicles.Count - 1) == index)
                await vm.LoadNext();

        }

        void lvVehicles_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            // Clearing the selection below raises this handler again with a null item, which this
            // check skips; clearing lets the same row be tapped twice.
            if (e.SelectedItem != null)
            {
                (BindingContext as VehicleSearchViewModel).OnSelect?.Execute(lvVehicles.SelectedItem as VehicleOverview);
            }
            lvVehicles.SelectedItem = null;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The filter panel shares the page's view model, so its bindings act on the same
            // search state.
            _filtersView.BindingContext = BindingContext;
        }

        void OnFilterChanged(object sender, System.EventArgs e)
        {
            Filter();
        }

        private void Filter()
        {
            // Toggles the menu: hides it if shown, otherwise shows it.
            if (SlideMenu.IsShown)
                this.HideMenuAction?.Invoke();
            else
                this.ShowMenuAction?.Invoke();
        }
    }
}
