/*
 * Shows a stocktake's invalid-location tyres and passes list and search events to the
 * StocktakeViewModel in the binding context. A tap selects a tyre, clearing the search resets the
 * filter, and scrolling to the end loads more.
 */
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StocktakeTyresInvalidLocationView : ContentPage
    {
        public StocktakeTyresInvalidLocationView()
        {
            InitializeComponent();
			lvTyres.ItemAppearing += LvTyres_ItemAppearing;
			txtSearch.TextChanged += TxtSearch_TextChanged;
			lvTyres.ItemSelected += LvTyres_ItemSelected;
		}

		void LvTyres_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
			if (e.SelectedItem != null) {
				var viewModel = base.BindingContext as StocktakeViewModel;
				if (viewModel.CanModifyStocktake) {
					viewModel.OnSelectInvalidTyre.Execute(lvTyres.SelectedItem as TyreOverview);
				}
				// Clearing the selection lets the same row be tapped again. The resulting
				// null-selection event is skipped by the outer check.
				lvTyres.SelectedItem = null;
				return;
			}
		}

		void TxtSearch_TextChanged(object sender, TextChangedEventArgs e) {
			var viewModel = base.BindingContext as StocktakeViewModel;
			// Only empty text resets the filter; other text does nothing here.
			if (string.IsNullOrEmpty(e.NewTextValue)) {
				viewModel.SetInvalidTyresFilter();
			}
		}

		void LvTyres_ItemAppearing(object sender, ItemVisibilityEventArgs e) {
			var viewModel = BindingContext as StocktakeViewModel;
			var currentItem = e.Item as TyreOverview;
			var currentIndex = viewModel.InvalidTyres.IndexOf(currentItem);
			// With 20 tyres, index 19 appearing triggers the next load.
			if (viewModel.InvalidTyres.Count - 1 == currentIndex) {
				viewModel.LoadMoreInvalidTyres();
			}
		}
	}
}
