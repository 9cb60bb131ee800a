namespace GarroVia.Core.Models.Vehicle
{
    /// <summary>
    /// Layout has one cell a character: '0' a wheel, '-' or '|' the axle line.
    /// </summary>
    public class AxleType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Layout { get; set; }
        public string IconUrl { get; set; }
        public bool TiresRounded { get; set; }
    }
}
