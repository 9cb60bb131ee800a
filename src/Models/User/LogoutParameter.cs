/*
 * Carries a single Logout flag as a parameter; it is false unless set.
 */
namespace GarroVia.Core.Models.User
{
    public class LogoutParameter
    {
        public bool Logout { get; set; }
    }
}
