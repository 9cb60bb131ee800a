/*
 * Base for the view models. At construction it takes the dialog and navigation services from
 * ViewModelLocator's container. It tracks IsBusy for the view and offers InitializeAsync and
 * UnloadAsync as hooks that do nothing unless a subclass overrides them. The progress calls go
 * through the Xamarin.Forms DependencyService and are skipped when no IProgressService is
 * registered.
 */
using GarroVia.Core.Controls;
using GarroVia.Services;
using System.Threading.Tasks;

namespace GarroVia.Core.ViewModels.Base
{
    public abstract class ViewModelBase : ExtendedBindableObject
    {
        protected readonly IDialogService DialogService;

        public INavigationService NavigationService { get; }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public ViewModelBase()
        {
            DialogService = ViewModelLocator.Resolve<IDialogService>();
            NavigationService = ViewModelLocator.Resolve<INavigationService>();
        }

        public virtual Task InitializeAsync(object navigationData) => Task.FromResult(false);

        public virtual Task UnloadAsync() => Task.FromResult(false);

        public void ShowProgress(string title) => Xamarin.Forms.DependencyService.Get<IProgressService>()?.ShowProgress(title);

        public void HideProgress() => Xamarin.Forms.DependencyService.Get<IProgressService>()?.HideProgress();
    }
}
