/*
 * An internal class, visible only within its assembly, that carries a single Refresh flag, false
 * unless set.
 */
namespace GarroVia.Core.Models.User
{
    class RefreshParameter
    {
        public bool Refresh { get; set; }
    }
}
