/*
 * Lets the user change a tyre's serial and size. InitializeAsync loads the size list once, sorted
 * by name, takes the Tyre passed as navigation data and selects its size. Serial and SelectedSize
 * each recompute CanEdit, which is true only with a non-empty serial and a chosen size. Edit sends
 * the tyre's id and active flag with the new serial and size, then opens the tyre view and removes
 * two back-stack entries, or else shows the server's message.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels.Base;
using Xamarin.Forms;
using Size = GarroVia.Core.Models.APIModels.Size;

namespace GarroVia.Core.ViewModels
{
    public class EditTyreViewModel : ViewModelBase
    {
        /// <summary>
        /// Set from the navigation data; Edit reads its Id and IsActive and sends them back
        /// unchanged.
        /// </summary>
        Tyre Tyre;
        ObservableCollection<Size> _sizes;
        Size _selectedSize;
        string _serial;
        bool _canEdit;
        readonly ISizeService _sizeService;
        readonly ITyreService _tyreService;
        readonly ISettingsService _settingsService;

        public ObservableCollection<Size> Sizes
        {
            get
            {
                return _sizes;
            }
            set
            {
                _sizes = value;
                RaisePropertyChanged(() => Sizes);
            }
        }

        public Size SelectedSize
        {
            get
            {
                return _selectedSize;
            }
            set
            {
                _selectedSize = value;
                RaisePropertyChanged(() => SelectedSize);
                CanEditCalc();
            }
        }

        public string Serial
        {
            get
            {
                return _serial;
            }
            set
            {
                _serial = value;
                RaisePropertyChanged(() => Serial);
                CanEditCalc();
            }
        }

        public bool CanEdit
        {
            get
            {
                return _canEdit;
            }
            set
            {
                _canEdit = value;
                RaisePropertyChanged(() => CanEdit);
            }
        }

        public ICommand OnEdit => new Command(() => Edit());

        public EditTyreViewModel(ISizeService sizeService,
            ITyreService tyreService,
            ISettingsService settingsService)
        {
            _sizeService = sizeService;
            _tyreService = tyreService;
            _settingsService = settingsService;
        }

        public override async Task InitializeAsync(object navigationData)
        {
            IsBusy = true;
            // Sizes must be loaded before the tyre's size is looked up in them. A failed load, or
            // no matching size, gives null, which leaves CanEdit false.
            await GetSizes();
            // as gives null for anything but a Tyre, and the next line then throws.
            Tyre = navigationData as Tyre;
            Serial = Tyre.Serial;
            SelectedSize = Sizes?.SingleOrDefault(x => x.Id == Tyre.SizeId);
            IsBusy = false;
        }

        async Task GetSizes()
        {
            // Fetches only while Sizes is null. A loaded list is reused on a later
            // InitializeAsync, and a failed load leaves null so the next call tries again.
            if (Sizes == null)
            {
                var result = await _sizeService.GetSizes(_settingsService.AuthAccessToken);

                if (result.IsSuccess)
                    Sizes = new ObservableCollection<Size>(result.Data.OrderBy(x => x.Name));
            }
        }

        void CanEditCalc()
        {
            // For example, an empty Serial with a size chosen gives false, while any non-empty
            // Serial plus a size gives true.
            CanEdit = !String.IsNullOrEmpty(Serial) && SelectedSize != null;
        }

        async void Edit()
        {
            // The progress indicator covers only the service call; the result is checked after it
            // is hidden.
            ShowProgress("Updating...");
            var tyre = new TyreEditBinding
            {
                IsActive = Tyre.IsActive,
                Id = Tyre.Id,
                Serial = Serial,
                SizeId = SelectedSize.Id
            };

            var response = await _tyreService.EditTyre(tyre, _settingsService.AuthAccessToken);
            HideProgress();

            if (response.IsSuccess)
            {
                await NavigationService.NavigateToAsync<TyreViewModel>(Tyre.Id);
                await NavigationService.RemoveLastFromBackStackAsync();
                await NavigationService.RemoveLastFromBackStackAsync();
            }
            else
            {
                // The alert has an empty title and shows the server's message.
                await DialogService.ShowAlertAsync(response.Message, "", "Close");
            }
        }
    }
}
