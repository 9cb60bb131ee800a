/*
 * Code-behind for a list of unchecked tyres that passes list and search events to the
 * StocktakeViewModel in BindingContext. Tapping a row runs the view model's selection command,
 * emptying the search box resets the filter, and showing the last row loads more rows.
 */
using System;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StocktakeTyresUncheckedView : ContentPage
    {
        public StocktakeTyresUncheckedView()
        {
            InitializeComponent();
            lvTyres.ItemAppearing += LvTyres_ItemAppearing;
            txtSearch.TextChanged += TxtSearch_TextChanged;
            lvTyres.ItemSelected += LvTyres_ItemSelected;

        }

        private void LvTyres_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                var viewModel = BindingContext as StocktakeViewModel;

                if (viewModel.CanModifyStocktake)
                {
                    viewModel.OnSelectUncheckedTyre.Execute(lvTyres.SelectedItem as TyreOverview);
                }
                // Clearing the selection lets the same row be tapped again; the null selection
                // event this raises is skipped by the check above.
                lvTyres.SelectedItem = null;
            }
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            var viewModel = BindingContext as StocktakeViewModel;
            // Only an emptied box resets the filter; other text causes no action here.
            if (String.IsNullOrEmpty(e.NewTextValue))
            {
                viewModel.SetUncheckedTyresFilter();
            }
        }

        private void LvTyres_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var viewModel = BindingContext as StocktakeViewModel;
            var data = e.Item as TyreOverview;
            var position = viewModel.UncheckedTyres.IndexOf(data);

            // With 20 rows, the row at index 19 (Count - 1) triggers the next load.
            if (viewModel.UncheckedTyres.Count - 1 == position){ viewModel.LoadMoreUncheckedTyres(); }
        }
    }
}
