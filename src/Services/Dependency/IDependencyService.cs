/*
 * Declares resolving a service instance by its reference type T.
 */
namespace GarroVia.Core.Services.Dependency
{
    public interface IDependencyService
    {
        T Get<T>() where T : class;
    }
}
