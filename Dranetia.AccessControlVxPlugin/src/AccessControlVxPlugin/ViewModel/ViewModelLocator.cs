/*
 * Builds one Unity container in a static constructor and installs it as the global service
 * locator, so Container and MainVM both resolve from it. Most registrations are one instance per
 * container, shared by every view that resolves them.
 */
using CommonServiceLocator;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Unity.ServiceLocation;
using Dranetia.AccessControlVxPlugin.Components;
using Dranetia.AccessControlVxPlugin.Managers;
using Dranetia.AccessControlVxPlugin.PluginAPI;
using Dranetia.AccessControlVxPlugin.Services.VxSdk;
using PluginLogger;

namespace Dranetia.AccessControlVxPlugin.ViewModel
{
    public class ViewModelLocator
    {
        static ViewModelLocator()
        {
            var container = ConfigureUnityContainer();
            ServiceLocator.SetLocatorProvider(() => container);
        }

        private static IServiceLocator ConfigureUnityContainer()
        {
            var container = new UnityContainer();

            // ContainerControlledLifetimeManager keeps one instance per container.
            // CalendarControlViewModel has no lifetime manager, so each resolve creates a new one.
            // PluginLog is built with the constructor argument "AccessControl".
            container.RegisterType<IVxSdk, VxSdk>(new ContainerControlledLifetimeManager())
                .RegisterType<IPluginHostManager, PluginHostManager>(new ContainerControlledLifetimeManager())
                .RegisterType<MainViewModel>(new ContainerControlledLifetimeManager())
                .RegisterType<CommunicationManager>(new ContainerControlledLifetimeManager())
                .RegisterType<ACCommunicationManager>(new ContainerControlledLifetimeManager())
                .RegisterType<PluginLog> (new ContainerControlledLifetimeManager(), new InjectionConstructor("AccessControl"))
                .RegisterType<CalendarControlViewModel>();

            return new UnityServiceLocator(container);
        }

        /// <summary>
        /// Resolves the container itself through the locator.
        /// </summary>
        public static IUnityContainer Container => ServiceLocator.Current.GetInstance<IUnityContainer>();

        public static MainViewModel MainVM => ServiceLocator.Current.GetInstance<MainViewModel>();
    }
}
