/*
 * Shows a four-tab page and keeps each tab's view model loaded when that tab is on screen. When
 * the page appears, it subscribes to tab-change messages, initializes the current tab's view
 * model, and then runs the main view model's appear command. Each later tab switch, whether made
 * by the user or by a message, initializes the newly shown tab again.
 */
using GarroVia.Core.ViewModels;
using Base = GarroVia.Core.ViewModels.Base;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainView : TabbedPage
    {
        public MainView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The override returns void, so the framework does not wait for these awaits. OnAppear
        /// runs only after the current tab has finished initializing.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Other screens switch tabs by sending "ChangeTab" from a MainViewModel with a tab
            // number. The subscription of an earlier appearance goes first, so one message runs
            // the callback once.
            MessagingCenter.Unsubscribe<MainViewModel, int>(this, "ChangeTab");
            MessagingCenter.Subscribe<MainViewModel, int>(this, "ChangeTab", (sender, arg) =>
            {
                // Tab numbers map as 0 tires, 1 vehicles, 2 tasks and 3 sites. For example, 2
                // shows TasksView, while 7 leaves the tab unchanged.
                switch (arg)
                {
                    case 0:
                        CurrentPage = TiresView;
                        break;
                    case 1:
                        CurrentPage = VehiclesView;
                        break;
                    case 2:
                        CurrentPage = TasksView;
                        break;
                    case 3:
                        CurrentPage = SitesView;
                        break;
                    default:
                        break;
                }
            });

            // Only the check that matches the shown tab runs, and that tab's view model is
            // initialized with a null parameter.
            if (CurrentPage is TiresView)
                await (this.TiresView.BindingContext as Base.ViewModelBase).InitializeAsync(null);
            if (CurrentPage is VehiclesView)
                await (this.VehiclesView.BindingContext as Base.ViewModelBase).InitializeAsync(null);
            if (CurrentPage is TasksView)
                await (this.TasksView.BindingContext as Base.ViewModelBase).InitializeAsync(null);
            if (CurrentPage is SitesView)
                await (this.SitesView.BindingContext as Base.ViewModelBase).InitializeAsync(null);

            (this.BindingContext as MainViewModel).OnAppear?.Execute(null);
        }

        /// <summary>
        /// Called for every tab change, including one set by the ChangeTab callback, so revisiting
        /// a tab reloads it each time.
        /// </summary>
        protected override async void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();

            if (CurrentPage is TiresView)
                await (this.TiresView.BindingContext as Base.ViewModelBase).InitializeAsync(null);
            if (CurrentPage is VehiclesView)
                await (this.VehiclesView.BindingContext as Base.ViewModelBase).InitializeAsync(null);
            if (CurrentPage is TasksView)
                await (this.TasksView.BindingContext as Base.ViewModelBase).InitializeAsync(null);
            if (CurrentPage is SitesView)
                await (this.SitesView.BindingContext as Base.ViewModelBase).InitializeAsync(null);
        }
    }
}
