/*
 * Fetches site types with a token into an ObservableCollection wrapped in a ResponseObject.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    public interface ISiteTypesService
    {
        Task<ResponseObject<ObservableCollection<SiteType>>> GetSiteTypes(string token);
    }
}
