using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.ViewModels.Base;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace GarroVia.Core.Converters
{
    /// <summary>
    /// A pattern id by its name in IPatternService.PatternsCache (null until the patterns have been loaded).
    /// </summary>
    public class PatternNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            ViewModelLocator.Resolve<IPatternService>().PatternsCache?.FirstOrDefault(x => Equals(x.Id, value))?.Name;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
