/*
 * Pattern lookup contract: GetPatterns fetches with a token, AddPattern takes none and returns a
 * Pattern, and PatternsCache exposes a get-only List supplied by the implementer.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    public interface IPatternService
    {
        Task<ResponseObject<ObservableCollection<Pattern>>> GetPatterns(string token);
        Task<ResponseObject<Pattern>> AddPattern(Pattern Pattern);
        List<Pattern> PatternsCache { get; }
    }
}
