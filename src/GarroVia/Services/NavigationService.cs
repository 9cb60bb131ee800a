/*
 * Navigates by view model type: it derives the page type from the view model's full name, creates
 * the page, shows it, then awaits the view model's InitializeAsync with the given parameter. Pages
 * are pushed onto the NavigationPage that is the main page. The login page, or a main page that is
 * not a NavigationPage, instead replaces the main page with a new NavigationPage. The stack
 * helpers and the view model properties read the main page's navigation stacks at call time.
 */
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels;
using GarroVia.Core.ViewModels.Base;
using GarroVia.Core.Views;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GarroVia.Services
{
    /// <summary>
    /// Finds the view of a view model by name (ViewModels.XViewModel to Views.XView), pushes it and
    /// initializes its view model. One instance serves the whole app.
    /// </summary>
    public class NavigationService : INavigationService
    {
        private readonly ISettingsService _settingsService;

        public NavigationService(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public Guid? ProcessIdPushed { get; set; }

        public ViewModelBase PreviousPageViewModel
        {
            get
            {
                var stack = Application.Current.MainPage?.Navigation.NavigationStack;
                // Returns the page just below the top one, or null when fewer than two pages are
                // on the stack or its BindingContext is not a ViewModelBase. Modal pages are not
                // considered.
                return stack != null && stack.Count > 1 ? stack[stack.Count - 2].BindingContext as ViewModelBase : null;
            }
        }

        public ViewModelBase CurrentPageViewModel
        {
            get
            {
                var navigation = Application.Current.MainPage?.Navigation;
                if (navigation == null)
                    return null;
                // A shown modal page takes precedence over the navigation stack, so this returns
                // the view model of whatever is on top.
                var page = navigation.ModalStack.LastOrDefault() ?? navigation.NavigationStack.LastOrDefault();
                return page?.BindingContext as ViewModelBase;
            }
        }

        public Task InitializeAsync()
        {
            // An empty stored token starts at login; any non-empty token goes straight to the main
            // view model.
            if (string.IsNullOrEmpty(_settingsService.AuthAccessToken))
                return NavigateToAsync<LoginViewModel>();
            return NavigateToAsync<MainViewModel>();
        }

        public Task NavigateToAsync<TViewModel>() where TViewModel : ViewModelBase => InternalNavigateToAsync(typeof(TViewModel), null);

        public Task NavigateToAsync<TViewModel>(object parameter) where TViewModel : ViewModelBase => InternalNavigateToAsync(typeof(TViewModel), parameter);

        public Task RemoveLastFromBackStackAsync()
        {
            var navigation = Application.Current.MainPage?.Navigation;
            // Removes the page just below the current one, so [A, B, C] becomes [A, C]; with a
            // single page nothing happens.
            if (navigation != null && navigation.NavigationStack.Count > 1)
                navigation.RemovePage(navigation.NavigationStack[navigation.NavigationStack.Count - 2]);
            return Task.FromResult(true);
        }

        public Task RemoveBackStackAsync()
        {
            var navigation = Application.Current.MainPage?.Navigation;
            if (navigation != null)
            {
                // Removes everything except the top page. ToList takes a snapshot first because
                // RemovePage changes the stack being iterated.
                foreach (var page in navigation.NavigationStack.Take(navigation.NavigationStack.Count - 1).ToList())
                    navigation.RemovePage(page);
            }
            return Task.FromResult(true);
        }

        public Task OpenModalAsync<TViewModel>(bool animate = true) where TViewModel : ViewModelBase => OpenModalAsync<TViewModel>(null, animate);

        public async Task OpenModalAsync<TViewModel>(object parameter, bool animate = true) where TViewModel : ViewModelBase
        {
            var page = CreatePage(typeof(TViewModel));
            await Application.Current.MainPage.Navigation.PushModalAsync(page, animate);
            // The view model initializes only after the modal push has completed.
            await ((ViewModelBase)page.BindingContext).InitializeAsync(parameter);
        }

        public Task<Page> PopModal(bool animate = true) => Application.Current.MainPage.Navigation.PopModalAsync(animate);

        private async Task InternalNavigateToAsync(Type viewModelType, object parameter)
        {
            var page = CreatePage(viewModelType);

            // Login always replaces the main page with a fresh NavigationPage, so no earlier page
            // can be reached by going back.
            if (page is LoginView || !(Application.Current.MainPage is NavigationPage navigationPage))
            {
                Application.Current.MainPage = new NavigationPage(page);
            }
            else
            {
                await navigationPage.PushAsync(page);
            }

            // CreatePage does not set BindingContext, so the created page must set a ViewModelBase
            // itself; otherwise this cast fails.
            await ((ViewModelBase)page.BindingContext).InitializeAsync(parameter);
        }

        private static Page CreatePage(Type viewModelType)
        {
            // Every occurrence of Model is removed, so GarroVia.Core.ViewModels.LoginViewModel
            // maps to GarroVia.Core.Views.LoginView. Any other Model inside the name is removed
            // too.
            var viewName = viewModelType.FullName.Replace("Model", string.Empty);
            // The view is looked up only in the view model's own assembly, so both types must be
            // in the same assembly.
            var viewType = viewModelType.GetTypeInfo().Assembly.GetType(viewName)
                ?? throw new Exception($"Cannot locate page type for {viewModelType}");
            return (Page)Activator.CreateInstance(viewType);
        }
    }
}
