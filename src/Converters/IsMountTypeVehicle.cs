/*
 * True only for MountType.Mounting; every other value, null included, gives false. Converting back
 * throws.
 */
using System;
using System.Globalization;
using GarroVia.Core.Models.Vehicle;
using Xamarin.Forms;

namespace GarroVia.Core.Converters
{
    public class IsMountTypeVehicle : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is MountType m && (m == MountType.Mounting);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
