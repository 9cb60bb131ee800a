/*
 * An exception that carries a GeolocationError and puts the value's name in its message. Both
 * constructors reject values that are not defined members of the enum by throwing
 * ArgumentException.
 */
using System;

namespace GarroVia.Core.Models.Location
{
    public class GeolocationException : Exception
    {
		public GeolocationError Error { get; private set; }

		public GeolocationException(GeolocationError error)
			: base("A geolocation error occured: " + error)
		{
			// Any integer can be cast to the enum, so this check is the only guarantee that Error
			// holds a named member.
			if (!Enum.IsDefined(typeof(GeolocationError), error))
				throw new ArgumentException("error is not a valid GelocationError member", "error");

			Error = error;
		}

		public GeolocationException(GeolocationError error, Exception innerException)
			: base("A geolocation error occured: " + error, innerException)
		{
			if (!Enum.IsDefined(typeof(GeolocationError), error))
				throw new ArgumentException("error is not a valid GelocationError member", "error");

			Error = error;
		}
	}
}
