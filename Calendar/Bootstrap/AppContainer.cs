/*
 * Registers each service interface with its implementation in the FreshMvvm container, so this
 * must run before any page model or service is resolved through it.
 */
using Calendar.IServices;
using Calendar.Services;
using FreshMvvm;

namespace Calendar.Bootstrap
{
    public static class AppContainer
    {
        public static void RegisterDependencies()
        {
            FreshIOC.Container.Register<ICacheService, CacheService>();
            FreshIOC.Container.Register<IRequestService, RequestService>();
            FreshIOC.Container.Register<ILocationService, LocationService>();
            FreshIOC.Container.Register<IDataService, DataService>();
        }
    }
}
