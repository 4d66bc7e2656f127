/*
 * Builds one Autofac container in a static constructor, which runs once before the class is first
 * used, and exposes it through a settable static property. Service classes are registered under
 * every interface they implement. The haptic service is fetched from the Xamarin.Forms dependency
 * service and registered as an existing instance.
 */
using Autofac;
using Tube.Services;
using Tube.Services.TubeServiceInterfaces;
using Xamarin.Forms;

namespace Tube.DependencyService
{
    public class AppDependencyBootstrapper
    {
        public static IContainer Container { get; set; }

        static AppDependencyBootstrapper()
        {
            // Create the builder with which components/services are registered.
            var builder = new ContainerBuilder();
            // Fetched when the class initialises, so the platform implementation needs to be
            // available to Xamarin.Forms by then.
            var hapticService = Xamarin.Forms.DependencyService.Get<IHapticService>();
            
            builder.RegisterType<StatusServiceService>().AsImplementedInterfaces();
            builder.RegisterType<StatusServiceWeekend>().AsImplementedInterfaces();
            builder.RegisterType<StationServiceService>().AsImplementedInterfaces();
            builder.RegisterType<DepartureServiceService>().AsImplementedInterfaces();
            builder.RegisterType<JourneyServiceService>().AsImplementedInterfaces();
            builder.RegisterType<HttpClientService>().AsImplementedInterfaces();
            builder.RegisterInstance(hapticService).AsImplementedInterfaces();
            // The container is built only after all registrations, because registrations can't be
            // added to a built container.
            Container = builder.Build();
        }
    }
}
