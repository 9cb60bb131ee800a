using System.Collections.ObjectModel;

namespace GarroVia.Core.Models.APIModels
{
    /// <summary>
    /// One page of a search: Total counts every match, PageCount the pages of PageSize.
    /// </summary>
    public class PagedResult<T>
    {
        public ObservableCollection<T> Data { get; set; } = new ObservableCollection<T>();
        public int Total { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
        public int PageCount { get; set; }
    }
}
