using FFImageLoading.Forms;
using GarroVia.Core.Controls;
using GarroVia.Core.ViewModels;
using Newtonsoft.Json.Linq;
using SlideOverKit;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlFilePath("Views\\InspectionView.xaml")]
    public partial class InspectionView : MenuContainerPage
    {
        InspectionFilterView _filtersView = new InspectionFilterView();
        public InspectionView()
        {
            InitializeComponent();

            var x = BindingContext;

            SlideMenu = _filtersView;

            MessagingCenter.Subscribe<InspectionViewModel>(this, "Filter", (sender) => Filter());

            lvTyres.ItemAppearing += LvVehicles_ItemAppearing;
            lvSites.ItemAppearing += LvVehicles_ItemAppearing;
            lvSpares.ItemAppearing += LvVehicles_ItemAppearing;
        }


        protected override void OnDisappearing()
        {
            (BindingContext as ViewModels.Base.ViewModelBase).UnloadAsync();

            base.OnDisappearing();
        }

        private void lvTyres_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            (BindingContext as InspectionViewModel).SelectedTyre = e.SelectedItem as Models.APIModels.TyreOverview;
        }

        private void lvSites_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            (BindingContext as InspectionViewModel).SelectedSite = e.SelectedItem as Models.APIModels.Site;
        }

        private void lvVehicles_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            (BindingContext as InspectionViewModel).SelectedVehicle = e.SelectedItem as Models.Vehicle.VehicleOverview;
        }

        private void lvObservationTasks_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection keeps observation tasks unselectable and lets the same row be
            // tapped again.
            lvObservationTasks.SelectedItem = null;
        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            (BindingContext as InspectionViewModel).CalcCanSave();
        }

        /// <summary>
        /// Shared by the tyre, site and spare lists: when the row that appears is the last entry of
        /// DisplaySelection, the next page is requested, so all three page through that one
        /// collection.
        /// </summary>
        private async void LvVehicles_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var vm = BindingContext as InspectionViewModel;

            dynamic item = e.Item;

            // The item is dynamic so IndexOf binds at run time to the collection's element type;
            // an item not in the collection gives -1 and loads nothing.
            int last = vm.DisplaySelection.IndexOf(item);

            if (vm.DisplaySelection.Count - 1 == last)
            {
                await vm.LoadNext();
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The slide-out filter panel shares this page's view model, so it must follow every
            // binding context change.
            _filtersView.BindingContext = BindingContext;
        }

        private void OnFilterChanged(object sender, EventArgs e)
        {
            Filter();
        }

        /// <summary>
        /// Toggles the panel: both the view model's "Filter" message and the filter-changed event
        /// close it when shown and open it otherwise.
        /// </summary>
        void Filter()
        {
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
