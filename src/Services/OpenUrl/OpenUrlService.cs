/*
 * Opens a URL string through Device.OpenUri; new Uri throws if the string is null or is not a
 * valid absolute URI.
 */
using System;
using Xamarin.Forms;

namespace GarroVia.Core.Services.OpenUrl
{
    public class OpenUrlService: IOpenUrlService
    {
        public void OpenUrl(string url)
        {
            Device.OpenUri(new Uri(url));
        }
    }
}
