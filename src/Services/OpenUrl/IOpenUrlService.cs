/*
 * Declares opening a URL string, with no result reported back.
 */
namespace GarroVia.Core.Services.OpenUrl
{
    public interface IOpenUrlService
    {
        void OpenUrl(string url);
    }
}
