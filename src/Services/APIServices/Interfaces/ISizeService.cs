/*
 * Size lookup contract: GetSizes fetches with a token, AddSize takes none and returns a Size, and
 * SizesCache exposes a get-only List supplied by the implementer.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    public interface ISizeService
    {
        Task<ResponseObject<ObservableCollection<Size>>> GetSizes(string token);
        Task<ResponseObject<Size>> AddSize(Size Size);
        List<Size> SizesCache { get; }
    }
}
