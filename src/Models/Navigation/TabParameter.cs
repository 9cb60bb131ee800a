/*
 * Carries a single tab index as a parameter; nothing here limits its range.
 */
namespace GarroVia.Core.Models.Navigation
{
    public class TabParameter
    {
        public int TabIndex { get; set; }
    }
}
