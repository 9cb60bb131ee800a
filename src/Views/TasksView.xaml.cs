/*
 * Shows a task list with a slide-out filter panel that shares the page's view model. The panel
 * opens or closes on a "Filter" message from TasksViewModel or on OnFilterChanged, and the list
 * asks the view model for more tasks when its last item appears.
 */
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.ViewModels;
using SlideOverKit;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TasksView : MenuContainerPage
    {
        private TasksFilterView _filtersView = new TasksFilterView();

        public TasksView()
        {
            InitializeComponent();

            SlideMenu = _filtersView;

            MessagingCenter.Subscribe<TasksViewModel>(this, "Filter", (sender) =>
            {
                Filter();
            });

            lvlTasks.ItemAppearing += LvTasks_ItemAppearing;
        }

        private void LvTasks_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var vm = BindingContext as TasksViewModel;

            var task = e.Item as TaskItem;
            // With 20 tasks, only the item at index 19 calls LoadNext.
            int index = vm.DisplayTasks.IndexOf(task);

            if(vm.DisplayTasks.Count - 1 == index)
                vm.LoadNext();
        }

        private void lvTasks_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection raises this event again, this time with a null item.
            lvlTasks.SelectedItem = null;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The filter panel binds to the same TasksViewModel as the page.
            _filtersView.BindingContext = BindingContext;
        }

        private void OnFilterChanged(object sender, EventArgs e)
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
