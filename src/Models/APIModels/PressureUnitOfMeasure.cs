/*
 * Pressure units Bar, Psi and kPa; Bar is 0 and the default.
 */
namespace GarroVia.Core.Models.APIModels
{
    public enum PressureUnitOfMeasure
    {
        Bar,
        Psi,
        kPa
    }
}
