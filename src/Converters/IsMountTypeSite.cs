/*
 * True only for MountType RemovingToSite or MovingToSite; other mount types, null and
 * non-MountType values give false. Converting back throws.
 */
using System;
using System.Globalization;
using GarroVia.Core.Models.Vehicle;
using Xamarin.Forms;

namespace GarroVia.Core.Converters
{
    public class IsMountTypeSite : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is MountType m && (m == MountType.RemovingToSite || m == MountType.MovingToSite);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
