namespace GarroVia.Core.Models.APIModels
{
    /// <summary>
    /// A search row: make, pattern, size, life and location as display text.
    /// </summary>
    public class TyreOverview
    {
        public int Id { get; set; }
        public int? LifeId { get; set; }
        public string Serial { get; set; }
        public string Casing { get; set; }
        public string Pattern { get; set; }
        public string Size { get; set; }
        public string Life { get; set; }
        public string Location { get; set; }
        public bool IsActive { get; set; }
        public int? LocationId { get; set; }
    }
}
