/*
 * Turns a user id into a UserName object that starts empty and fills its Result later, so bindings
 * must target Result. Each conversion fetches the user list through IAccountService with the
 * stored access token. It then takes the matching user's display name, or the id itself when no
 * user matches.
 */
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels.Base;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace GarroVia.Core.Converters
{
    /// <summary>
    /// A user id to an object whose Result becomes that user's DisplayName once IAccountService's users have loaded.
    /// </summary>
    public class UserDisplayNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = new UserName();
            name.Load(value as string);
            return name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        public class UserName : ExtendedBindableObject
        {
            private string _result;
            public string Result
            {
                get => _result;
                set
                {
                    _result = value;
                    // Raising the change is what updates the view after the fetch, because Convert
                    // has already returned this object.
                    RaisePropertyChanged(() => Result);
                }
            }

            /// <summary>
            /// Convert does not await this call, so it returns before Result is set.
            /// </summary>
            public async void Load(string id)
            {
                // A null or empty id leaves Result null. Because the caller passes value as
                // string, any non-string value does the same.
                if (string.IsNullOrEmpty(id))
                    return;
                var response = await ViewModelLocator.Resolve<IAccountService>().GetUsers(null, null, ViewModelLocator.Resolve<ISettingsService>().AuthAccessToken);
                // A null Data or no matching user shows the raw id instead.
                Result = response.Data?.FirstOrDefault(x => x.Id == id)?.DisplayName ?? id;
            }
        }
    }
}
