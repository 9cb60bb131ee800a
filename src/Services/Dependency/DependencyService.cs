/*
 * Forwards generic lookups to the static Xamarin.Forms DependencyService, so callers can depend on
 * an interface instead.
 */
using Xamarin.Forms;

namespace GarroVia.Core.Services.Dependency
{
    public class DependencyService : IDependencyService
    {
        public T Get<T>() where T : class
        {
            return Xamarin.Forms.DependencyService.Get<T>();
        }
    }
}
