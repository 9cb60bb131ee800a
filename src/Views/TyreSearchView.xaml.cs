/*
 * Code-behind for a tyre search page that shares its view model with a slide-out filter panel and
 * toggles that panel on a "Filter" message or a filter-changed event. It also pages tyres in as
 * the list scrolls and hands taps to the view model's select command.
 */
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.ViewModels;
using System;
using Xamarin.Forms;

namespace GarroVia.Core.Views
{
    public partial class TyreSearchView
    {
        TyreSearchFilter _filtersView = new TyreSearchFilter();

        public TyreSearchView()
        {
            InitializeComponent();
            SlideMenu = _filtersView;
            MessagingCenter.Subscribe<TyreSearchViewModel>(this, "Filter", (sender) => { Filter(); });
            lvTyres.ItemAppearing += LvTyres_ItemAppearing;
        }

        private async void LvTyres_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var viewmodel = BindingContext as TyreSearchViewModel;
            var item = e.Item as TyreOverview;

            // infinite list
            int index = viewmodel.DisplayTyres.IndexOf(item);
            // Only the last displayed item triggers the next load; with 20 tyres, that is index
            // 19.
            if (viewmodel.DisplayTyres.Count - 1 == index)
                await viewmodel.LoadNext();
        }

        private void lvTyres_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                (BindingContext as TyreSearchViewModel).OnSelect?.Execute(lvTyres.SelectedItem as TyreOverview);
            }
            // Clearing the selection lets the same tyre be tapped again; the null it raises is
            // skipped by the check above.
            lvTyres.SelectedItem = null;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The filter panel is not in the page's visual tree, so it needs the view model passed
            // in here.
            _filtersView.BindingContext = BindingContext;
        }

        void OnFilterChanged(object sender, EventArgs e)
        {
            Filter();
        }

        private void Filter()
        {
            if (SlideMenu.IsShown)
                HideMenuAction?.Invoke();
            else
                ShowMenuAction?.Invoke();
        }
    }
}
