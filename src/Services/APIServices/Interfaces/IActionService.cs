using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    public interface IActionService
    {
        /// <summary>
        /// Models.APIModels.Action resolves through the enclosing GarroVia.Core namespace.
        /// </summary>
        Task<ResponseObject<ObservableCollection<Models.APIModels.Action>>> GetActions(string token);
    }
}
