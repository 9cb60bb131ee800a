/*
 * Owns the app's TinyIoC container and fills it once in the static constructor. Every concrete
 * ViewModelBase type in this assembly is registered, the app-wide services are registered as
 * singletons, and the API services are added through UpdateDependencies. Views opt in through the
 * attached AutoWireViewModel property. When it changes, the view's type name is mapped to a view
 * model type by a naming convention, and the resolved instance becomes the view's BindingContext.
 * Resolve gives other code the same container.
 */
using GarroVia.Core.Services.APIServices;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.AudioManager;
using GarroVia.Core.Services.AxleTypes;
using GarroVia.Core.Services.Bluetooth;
using GarroVia.Core.Services.Dependency;
using GarroVia.Core.Services.Fleets;
using GarroVia.Core.Services.Identity;
using GarroVia.Core.Services.OpenUrl;
using GarroVia.Core.Services.RequestProvider;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.Services.User;
using GarroVia.Core.Services.Vehicles;
using GarroVia.Services;
using System;
using System.Linq;
using System.Reflection;
using TinyIoC;
using Xamarin.Forms;

namespace GarroVia.Core.ViewModels.Base
{
    public static class ViewModelLocator
    {
        /// <summary>
        /// Written only by the static constructor and UpdateDependencies; every Resolve call and
        /// every auto-wired view reads from this one container.
        /// </summary>
        private static readonly TinyIoCContainer _container;

        /// <summary>
        /// Attached property set on views in XAML; its value matters only through the
        /// propertyChanged callback, which does the wiring.
        /// </summary>
        public static readonly BindableProperty AutoWireViewModelProperty =
            BindableProperty.CreateAttached("AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), default(bool), propertyChanged: OnAutoWireViewModelChanged);

        public static bool GetAutoWireViewModel(BindableObject bindable) => (bool)bindable.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(BindableObject bindable, bool value) => bindable.SetValue(AutoWireViewModelProperty, value);

        static ViewModelLocator()
        {
            // The static constructor runs once, before any member of this class is first used, so
            // all registrations exist before the first Resolve or auto-wire.
            _container = new TinyIoCContainer();

            // View models: one instance a view.
            foreach (var type in typeof(ViewModelLocator).GetTypeInfo().Assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(ViewModelBase).IsAssignableFrom(t)))
                _container.Register(type);

            // Services that hold state for the whole app.
            _container.Register<IDependencyService, Services.Dependency.DependencyService>().AsSingleton();
            _container.Register<ISettingsService, SettingsService>().AsSingleton();
            _container.Register<INavigationService, NavigationService>().AsSingleton();
            _container.Register<IDialogService, DialogService>().AsSingleton();
            _container.Register<IRequestProvider, RequestProvider>().AsSingleton();
            _container.Register<IOpenUrlService, OpenUrlService>().AsSingleton();
            _container.Register<IBluetoothScanner, BluetoothScanner>().AsSingleton();
            _container.Register<IAudioManager, AudioManager>().AsSingleton();

            // Runs after the singleton registrations, so the container is complete when the
            // constructor ends; a later call registers the same mappings again.
            UpdateDependencies(false);
        }

        public static void UpdateDependencies(bool useMockServices)
        {
            // No mock services exist: the real ones are registered either way.
            _container.Register<IIdentityService, IdentityService>();
            _container.Register<INotificationTokenService, NotificationTokenService>();
            // Only these four API services and the app-wide services above are marked AsSingleton;
            // the others here keep the container's default lifetime for interface registrations.
            _container.Register<IAccountService, AccountServices>().AsSingleton();
            _container.Register<IMakeService, MakeService>().AsSingleton();
            _container.Register<IPatternService, PatternService>().AsSingleton();
            _container.Register<ISizeService, SizeService>().AsSingleton();
            _container.Register<ILocationService, LocationService>();
            _container.Register<IFleetService, FleetService>();
            _container.Register<IAxleTypesService, AxleTypesService>();
            _container.Register<IUserService, UserService>();
            // A second ILocationService from the Services.Location namespace, named in full so it
            // does not clash with the one registered just above.
            _container.Register<Services.Location.ILocationService, Services.Location.LocationService>();
            _container.Register<IVehicleService, VehicleService>();
            _container.Register<ITyreService, TyreService>();
            _container.Register<IActionService, ActionService>();
            _container.Register<IAttachmentService, AttachmentService>();
            _container.Register<IContactService, ContactService>();
            _container.Register<IFailureTypeService, FailureTypeService>();
            _container.Register<IFailuresService, FailuresService>();
            _container.Register<IObservationService, ObservationService>();
            _container.Register<IObservationTypeService, ObservationTypeService>();
            _container.Register<IProcessLogService, ProcessLogService>();
            _container.Register<ISiteTypesService, SiteTypesService>();
            _container.Register<ISitesService, SitesService>();
            _container.Register<IStocktakeService, StocktakeService>();
            _container.Register<ITaskService, TasksService>();
            _container.Register<ITyreObservationService, TyreObservationService>();
            _container.Register<IVehicleCategoryService, VehicleCategoryService>();

        }

        /// <summary>
        /// Shared way into the container; ViewModelBase's constructor takes its dialog and
        /// navigation services through it.
        /// </summary>
        public static T Resolve<T>() where T : class => _container.Resolve<T>();

        private static void OnAutoWireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The new value is never read, so any change of the property, even back to false,
            // triggers wiring; only Elements, which carry a BindingContext, are wired.
            if (!(bindable is Element view))
                return;

            var viewType = view.GetType();
            // Naming convention: for example GarroVia.Core.Views.VehicleView becomes
            // GarroVia.Core.ViewModels.VehicleViewModel, and that type is looked up in the view's
            // own assembly.
            var viewModelName = viewType.FullName.Replace(".Views.", ".ViewModels.") + "Model";
            var viewModelType = viewType.GetTypeInfo().Assembly.GetType(viewModelName);

            // Child views that share their parent's view model have none of their own.
            if (viewModelType == null)
                return;

            // Resolving by type builds the view model with its constructor arguments taken from
            // the container; VehicleViewModel gets its four services this way.
            view.BindingContext = _container.Resolve(viewModelType);
        }
    }
}
