/*
 * Declares navigation driven by view-model types rather than pages. A caller can push or open a
 * modal for a ViewModelBase type, optionally with a parameter, trim the back stack, and pop
 * modals. The interface also exposes the current and previous page view models and a nullable
 * process id.
 */
using System;
using System.Threading.Tasks;
using GarroVia.Core.ViewModels.Base;
using Xamarin.Forms;

namespace GarroVia.Services
{
    public interface INavigationService
    {
        Guid? ProcessIdPushed { get; set; }
        ViewModelBase PreviousPageViewModel { get; }
        Task InitializeAsync();
        Task NavigateToAsync<TViewModel>() where TViewModel : ViewModelBase;
        Task NavigateToAsync<TViewModel>(object parameter) where TViewModel : ViewModelBase;
        Task RemoveLastFromBackStackAsync();
        Task RemoveBackStackAsync();
        Task OpenModalAsync<TViewModel>(bool animate = true) where TViewModel : ViewModelBase;
        Task OpenModalAsync<TViewModel>(object parameter, bool animate = true) where TViewModel : ViewModelBase;
        /// <summary>
        /// Popping returns a Page to the caller rather than a bare Task.
        /// </summary>
        Task<Page> PopModal(bool animate = true);
        ViewModelBase CurrentPageViewModel { get; }
    }
}
