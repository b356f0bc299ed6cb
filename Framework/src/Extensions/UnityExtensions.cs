/*
 * Convention-based registration that scans the application's assemblies and maps interfaces to
 * concrete classes in a Unity container. It also sets up the wiring MediatR needs to get its
 * handlers from that container. Both public register methods go through Register and differ only
 * in the predicate that picks the contract. Types first loads the matching DLL files from the base
 * directory, then collects the types of every loaded assembly with the required name prefix.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MediatR;
using Unity;
using Unity.Lifetime;

namespace Renlaza.Common.Extensions
{
    /// <summary>
    /// Registro por convención en el contenedor Unity.
    /// </summary>
    public static class UnityExtensions
    {
        /// <summary>
        /// Registra cada clase que implementa una versión cerrada de la interfaz genérica, con esa interfaz y
        /// las interfaces de la clase que derivan de ella.
        /// </summary>
        public static IUnityContainer RegisterGenericInterface(this IUnityContainer container, Type genericInterface, Func<ITypeLifetimeManager> lifetimeManager)
        {
            return Register(container, i => i.IsGenericType && i.GetGenericTypeDefinition() == genericInterface, lifetimeManager);
        }

        /// <summary>
        /// Registra cada clase que implementa una interfaz derivada de la indicada, con esas interfaces.
        /// </summary>
        public static IUnityContainer RegisterInterface(this IUnityContainer container, Type baseInterface, Func<ITypeLifetimeManager> lifetimeManager)
        {
            return Register(container, i => i == baseInterface, lifetimeManager);
        }

        /// <summary>
        /// Registra el mediador (MediatR) que resuelve los manejadores desde el contenedor.
        /// </summary>
        public static IUnityContainer RegisterMediator(this IUnityContainer container)
        {
            return container
                .RegisterInstance<ServiceFactory>(type => Resolve(container, type))
                .RegisterType(typeof(IRequestHandler<,>), typeof(AsyncRequestHandlerAdapter<,>), null, new TransientLifetimeManager())
                .RegisterType<IMediator, Mediator>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Resolution failures become null, so the registered ServiceFactory returns null for a
        /// type the container cannot build instead of throwing.
        /// </summary>
        private static object Resolve(IUnityContainer container, Type type)
        {
            try
            {
                return container.Resolve(type);
            }
            catch (ResolutionFailedException)
            {
                return null;
            }
        }

        private static IUnityContainer Register(IUnityContainer container, Func<Type, bool> match, Func<ITypeLifetimeManager> lifetimeManager)
        {
            foreach (var type in Types().Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition))
            {
                // An interface qualifies when it matches itself or inherits a matching interface.
                // Because GetInterfaces also returns inherited interfaces, a class implementing a
                // derived interface is registered under both the derived and the base interface.
                foreach (var contract in type.GetInterfaces().Where(i => match(i) || i.GetInterfaces().Any(match)))
                {
                    // Registrations are unnamed, so when two classes share a contract the later
                    // registration replaces the earlier default mapping. The factory is called per
                    // registration, so no lifetime manager instance is shared.
                    container.RegisterType(contract, type, null, lifetimeManager());
                }
            }

            return container;
        }

        private static Type[] Types()
        {
            var directory = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var file in Directory.GetFiles(directory, "Renlaza.*.dll"))
            {
                var name = AssemblyName.GetAssemblyName(file);
                // Loaded assemblies are compared by simple name, so a DLL already in the domain is
                // not loaded a second time.
                if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == name.Name))
                {
                    Assembly.Load(name);
                }
            }

            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetName().Name.StartsWith("Renlaza", StringComparison.Ordinal))
                .SelectMany(a =>
                {
                    try
                    {
                        return a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        // When some types of an assembly fail to load, the ones that did load are
                        // still scanned rather than dropping the whole assembly.
                        return ex.Types.Where(t => t != null).ToArray();
                    }
                })
                .ToArray();
        }
    }
}
