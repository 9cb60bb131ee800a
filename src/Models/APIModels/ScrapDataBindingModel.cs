namespace GarroVia.Core.Models.APIModels
{
    /// <summary>
    /// ImageUpload is a Base64 photo or null.
    /// </summary>
    public class ScrapDataBindingModel
    {
        public int Id { get; set; }
        public int FailureId { get; set; }
        public bool Buffed { get; set; }
        public bool Rejected { get; set; }
        public string Comments { get; set; }
        public string ImageUpload { get; set; }
    }
}
