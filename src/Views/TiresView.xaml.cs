/*
 * Shows a tyre list page with a slide-over filter panel, which opens or closes when the view model
 * sends a "Filter" message or OnFilterChanged fires. When the last displayed item appears, the
 * view model loads more, and a tapped tyre's Id goes to its select command.
 */
using FontAwesome;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TiresView : SlideOverKit.MenuContainerPage
    {
        private TyresFilterView _filtersView = new TyresFilterView();

        public TiresView()
        {
            InitializeComponent();

            this.SlideMenu = _filtersView;

            MessagingCenter.Subscribe<TiresViewModel>(this, "Filter", (sender) =>
            {
                Filter();
            });

            lvTyres.ItemAppearing += LvTyres_ItemAppearing;
        }

        private void LvTyres_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var vm = BindingContext as TiresViewModel;

            TyreOverview tyre = e.Item as TyreOverview;
            // Get the index of the item being bound
            int index = vm.DisplayTyres.IndexOf(tyre);
            // Only the final item triggers paging: with 20 tyres shown, index 19 calls LoadNext.
            if (vm.DisplayTyres.Count - 1 == index)
            {
                vm.LoadNext();
            }
        }

        private void lvTyres_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                var vm = BindingContext as TiresViewModel;
                vm.OnSelect?.Execute((lvTyres.SelectedItem as TyreOverview).Id);
            }

            // Clearing the selection lets the same tyre be tapped again, and the re-raised event
            // with null is skipped by the check above.
            lvTyres.SelectedItem = null;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Passing the new context on binds the filter panel to the page's own view model.
            _filtersView.BindingContext = BindingContext;
        }

        private void OnFilterChanged(object sender, EventArgs e)
        {
            Filter();
        }

        private void Filter()
        {
            // Toggles the panel, and the null-conditional calls do nothing while an action is
            // unset.
            if (this.SlideMenu.IsShown)
            {
                this.HideMenuAction?.Invoke();
            }
            else
            {
                this.ShowMenuAction?.Invoke();
            }
        }
    }
}
