/*
 * Code-behind for the page listing checked stocktake tyres, routing list and search events to the
 * StocktakeViewModel read from BindingContext. A selected tyre goes to a view-model command,
 * clearing the search resets the filter, and reaching the last loaded row asks for more tyres.
 * Each handler needs BindingContext to be a StocktakeViewModel.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GarroVia.Core.Models;
using GarroVia.Core.ViewModels;
using GarroVia.Core.Models.APIModels;

namespace GarroVia.Core.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StocktakeTyresCheckedView : ContentPage
	{
		public StocktakeTyresCheckedView ()
		{
			InitializeComponent ();

			lvTyres.ItemAppearing += LvTyres_ItemAppearing;
			txtSearch.TextChanged += TxtSearch_TextChanged;

            // Handles Stocktake Tyres Checked list OnSelect event
            lvTyres.ItemSelected += LvTyres_ItemSelected;
        }

        /// <summary>
        ///    Passes the selected tyre to the view model when the stocktake can be modified
        /// </summary>
        private void LvTyres_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                StocktakeViewModel viewModel = this.BindingContext as StocktakeViewModel;
                if (viewModel.CanModifyStocktake)
                {
                    viewModel.OnSelectCheckedTyre.Execute(lvTyres.SelectedItem as TyreOverview);
                }
                // Clearing the selection raises ItemSelected again with null, which the check
                // above ignores, and lets the same tyre be tapped again.
                lvTyres.SelectedItem = null;
			}
		}

		private void TxtSearch_TextChanged (object sender, TextChangedEventArgs e)
		{
			StocktakeViewModel viewModel = this.BindingContext as StocktakeViewModel;

			// Only an empty search box resets the filter; other text changes do nothing here.
			if (string.IsNullOrEmpty(e.NewTextValue))
			{
				viewModel.SetCheckedTyresFilter();
			}
		}

		private void LvTyres_ItemAppearing (object sender, ItemVisibilityEventArgs e)
		{
			StocktakeViewModel viewModel = this.BindingContext as StocktakeViewModel;

			var item = e.Item as TyreOverview;

			var lastItemIndex = viewModel.CheckedTyres.IndexOf(item);

			// With 20 loaded tyres, the row at index 19 triggers loading the next batch.
			if (viewModel.CheckedTyres.Count-1 == lastItemIndex)
			{
				viewModel.LoadMoreCheckedTyres();
			}
		}
	}
}
