/*
 * Builds the WCF hosts for the REST services. For a service type it adds a JSON endpoint for each
 * service-contract interface and makes every call get a new instance, resolved from the
 * application's Unity container and disposed when the call ends. CreateServiceHost reads the
 * container and the REST configuration through ApplicationContext.Instance and attaches
 * ContainerInstanceBehavior; when the host is opened, that behavior's ApplyDispatchBehavior
 * installs it as the instance provider on the endpoints.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Renlaza.Common.Infraestructure;
using Renlaza.Configuration.Ws;
using Stubs.ServiceModel;
using Unity;

namespace Renlaza.Common.Web.Services
{
    /// <summary>
    /// Fábrica de hosts de los servicios REST: una instancia por petición, resuelta del contenedor de la aplicación
    /// (<see cref="ApplicationInstance.ApplicationContainer"/>), y un endpoint JSON por contrato del servicio con el
    /// binding y el comportamiento de <see cref="RestConfiguration"/>.
    /// </summary>
    public class UnityServiceHostFactory : ServiceHostFactory
    {
        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            // The cast requires ApplicationContext.Instance to be an ApplicationInstance; any
            // other type makes the cast throw InvalidCastException before a host is built.
            var container = ((ApplicationInstance)ApplicationContext.Instance).ApplicationContainer;
            var configuration = container.Resolve<RestConfiguration>();
            var host = new ServiceHost(serviceType, baseAddresses);

            // GetInterfaces also returns inherited interfaces, and each one is checked for
            // ServiceContractAttribute only on its own declaration.
            foreach (var contract in serviceType.GetInterfaces().Where(x => x.IsDefined(typeof(ServiceContractAttribute), false)))
            {
                // The empty relative address puts every contract's endpoint at the host's base
                // address itself.
                host.AddServiceEndpoint(contract.FullName, configuration.HttpJsonBinding, string.Empty).Behaviors.Add(configuration.RestBehavior);
            }

            // PerCall gives each call its own instance, so every request is resolved from the
            // container and then released.
            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.PerCall;
            var debug = host.Description.Behaviors.Find<ServiceDebugBehavior>();
            if (debug != null)
            {
                // La raíz del servicio es una operación (GET ""), no la página de ayuda.
                debug.HttpHelpPageEnabled = false;
            }

            // Without this behavior the service would be built through a parameterless
            // constructor, which types such as Tenant do not have.
            host.Description.Behaviors.Add(new ContainerInstanceBehavior(container, serviceType));
            host.Description.Behaviors.Add(new TaskOperationBehavior());
            host.Description.Behaviors.Add(new WebFaultBehavior());
            host.Description.Behaviors.Add(new WebHttpTransportBehavior());

            return host;
        }

        /// <summary>
        /// Crea las instancias del servicio desde el contenedor.
        /// </summary>
        private class ContainerInstanceBehavior : IServiceBehavior, IInstanceProvider
        {
            private readonly IUnityContainer Container;

            private readonly Type ServiceType;

            public ContainerInstanceBehavior(IUnityContainer container, Type serviceType)
            {
                Container = container;
                ServiceType = serviceType;
            }

            public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
                // Only ChannelDispatcher entries are handled; the provider is set on each endpoint
                // of each one.
                foreach (var dispatcher in serviceHostBase.ChannelDispatchers.OfType<ChannelDispatcher>())
                {
                    foreach (var endpoint in dispatcher.Endpoints)
                    {
                        endpoint.DispatchRuntime.InstanceProvider = this;
                    }
                }
            }

            public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
            }

            public object GetInstance(InstanceContext instanceContext)
            {
                // Each call resolves the service type anew, so the container supplies the
                // constructor arguments, such as IMediator.
                return Container.Resolve(ServiceType);
            }

            public object GetInstance(InstanceContext instanceContext, Message message)
            {
                return GetInstance(instanceContext);
            }

            /// <summary>
            /// Only instances that implement IDisposable are disposed; any other instance is just
            /// left for collection.
            /// </summary>
            public void ReleaseInstance(InstanceContext instanceContext, object instance)
            {
                (instance as IDisposable)?.Dispose();
            }
        }
    }
}
