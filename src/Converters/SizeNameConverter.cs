using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.ViewModels.Base;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace GarroVia.Core.Converters
{
    /// <summary>
    /// A size id by its name in ISizeService.SizesCache (null until the sizes have been loaded).
    /// </summary>
    public class SizeNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            ViewModelLocator.Resolve<ISizeService>().SizesCache?.FirstOrDefault(x => Equals(x.Id, value))?.Name;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
