/*
 * Keeps one static service provider so code without constructor injection can resolve registered
 * services, and Initialize must run before Get.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Core.Presentation;

public static class DependencyHelper
{
    private static IServiceProvider? Services { get; set; }

    public static void Initialize(IServiceProvider serviceProvider) => Services = serviceProvider;

    public static T Get<T>() where T : notnull
    {
        // Services is still null here if Initialize has not been called.
        var service = Services!.GetService<T>();
        // An unregistered type resolves to null, which is turned into an exception so callers
        // never receive null.
        return service is not null
            ? service
            : throw new InvalidOperationException("Service '" + typeof(T).FullName + "' is not registered.");
    }
}
