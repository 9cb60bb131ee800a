/*
 * Shows a stocktake page whose current tab is one of five child views that all share the page's
 * binding context. When the page appears it may start on the not-loaded tab, then switches tabs on
 * ChangeTab messages sent by StocktakeViewModel.
 */
using GarroVia.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StocktakeView
    {
        public StocktakeView()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Requires the binding context to already be a StocktakeViewModel when the page
            // appears, because model is dereferenced next.
            var model = BindingContext as StocktakeViewModel;

            // Arriving from the tyre-add flow opens the not-loaded tab first.
            if (model.NavigatingFromTyreAdd)
                CurrentPage = NotLoadedView;

            MessagingCenter.Subscribe<StocktakeViewModel, int>(this, nameof(StocktakeViewModel.ChangeTab), (StocktakeViewModel sender, int arg) =>
            {
                // The integer picks the tab, for example 2 shows CheckedView; values outside 0 to
                // 4 leave the current tab unchanged.
                switch (arg)
                {
                    case 0:
                        CurrentPage = OverviewView;
                        break;

                    case 1:
                        CurrentPage = UncheckedView;
                        break;

                    case 2:
                        CurrentPage = CheckedView;
                        break;

                    case 3:
                        CurrentPage = InvalidLocationView;
                        break;

                    case 4:
                        CurrentPage = NotLoadedView;
                        break;
                }
            });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // This runs on every context change, so the child views always bind to the page's
            // current view model.
            OverviewView.BindingContext = BindingContext;
            CheckedView.BindingContext = BindingContext;
            UncheckedView.BindingContext = BindingContext;
            InvalidLocationView.BindingContext = BindingContext;
            NotLoadedView.BindingContext = BindingContext;
        }
    }
}
