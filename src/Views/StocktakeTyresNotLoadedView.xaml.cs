/*
 * Code-behind for a stocktake page: a tapped tyre row goes to the view model's select command, and
 * an emptied search box resets its not-found tyres filter.
 */
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StocktakeTyresNotLoadedView : ContentPage
    {
        public StocktakeTyresNotLoadedView()
        {
            InitializeComponent();

            txtSearch.TextChanged += TxtSearch_TextChanged;
            lvTyres.ItemSelected += LvTyres_ItemSelected;
        }

        private void LvTyres_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this event again with a null item, which this
            // check skips.
            if (e.SelectedItem != null)
            {
                var viewModel = BindingContext as StocktakeViewModel;
                viewModel.OnSelectNotFoundTyre.Execute(lvTyres.SelectedItem as TyreAddBindingStockTake);
                // Deselecting lets the same row be tapped again and fire the command again.
                lvTyres.SelectedItem = null;
            }
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            var viewModel = BindingContext as StocktakeViewModel;

            // Non-empty text leaves the filter untouched in this handler.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                viewModel.SetNotFoundTyresFilter();
            }
        }
    }
}
