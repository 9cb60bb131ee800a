/*
 * Code-behind for a page that lists sites and has a slide-out filter panel. The panel shares the
 * page's binding context and is toggled by a "Filter" message from SitesViewModel or by a
 * filter-changed event. Reaching the end of the list asks the view model for more items.
 */
using GarroVia.Core.ViewModels;
using SlideOverKit;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SitesView : MenuContainerPage
    {
        /// <summary>
        /// Created once and kept as the slide menu, so filter state survives each toggle.
        /// </summary>
        private SitesFilterView _filtersView = new SitesFilterView();

        public SitesView()
        {
            InitializeComponent();

            SlideMenu = _filtersView;

            MessagingCenter.Subscribe<SitesViewModel>(this, "Filter", (sender) => {
                Filter();
            });

            lvSites.ItemAppearing += LvSites_ItemAppearing;
        }

        private void LvSites_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var dataContext = this.BindingContext as SitesViewModel;
            var item = e.Item as Models.APIModels.Site;
            var itemIndex = dataContext.DisplaySites.IndexOf(item);
                            
            // Loads more only when the appearing item is the last one, e.g. with 20 sites, index
            // 19.
            if(dataContext.DisplaySites.Count-1 == itemIndex)
            {
                dataContext.LoadNext();
            }            
        }

        private void lvSites_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets the same row be selected again later.
            lvSites.SelectedItem = null;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            _filtersView.BindingContext = BindingContext;
        }

        private void OnFilterChanged(object sender, EventArgs e)
        {
            Filter();
        }

        private void Filter()
        {
            // Toggles the panel; null-conditional calls skip actions not yet assigned.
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
