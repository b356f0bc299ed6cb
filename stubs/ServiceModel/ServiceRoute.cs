// Stands in for System.ServiceModel.Activation.ServiceRoute (System.ServiceModel.Activation.dll), which Mono lacks.
// Mono cannot route ASP.NET requests into WCF, so the route only keeps what a host program needs to open the
// service itself: its prefix, its factory and its service type.
namespace System.ServiceModel.Activation
{
    using System.Reflection;
    using System.Web;
    using System.Web.Routing;

    public class ServiceRoute : RouteBase
    {
        public ServiceRoute(string routePrefix, ServiceHostFactoryBase serviceHostFactory, Type serviceType)
        {
            if (routePrefix == null)
            {
                throw new ArgumentNullException(nameof(routePrefix));
            }

            if (serviceHostFactory == null)
            {
                throw new ArgumentNullException(nameof(serviceHostFactory));
            }

            if (serviceType == null)
            {
                throw new ArgumentNullException(nameof(serviceType));
            }

            this.RoutePrefix = routePrefix;
            this.ServiceHostFactory = serviceHostFactory;
            this.ServiceType = serviceType;
        }

        public string RoutePrefix { get; }

        public ServiceHostFactoryBase ServiceHostFactory { get; }

        public Type ServiceType { get; }

        /// <summary>
        /// Creates the service host through the route's <see cref="ServiceHostFactory"/>, asked through its protected
        /// CreateServiceHost(Type, Uri[]) (Mono's public CreateServiceHost(string, Uri[]) throws NotImplementedException).
        /// </summary>
        public ServiceHostBase CreateServiceHost(params Uri[] baseAddresses)
        {
            var create = typeof(ServiceHostFactory).GetMethod(
                "CreateServiceHost",
                BindingFlags.Instance | BindingFlags.NonPublic,
                null,
                new[] { typeof(Type), typeof(Uri[]) },
                null);
            try
            {
                return (ServiceHostBase)create.Invoke(this.ServiceHostFactory, new object[] { this.ServiceType, baseAddresses });
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                throw ex.InnerException;
            }
        }

        public override RouteData GetRouteData(HttpContextBase httpContext)
        {
            return null;
        }

        public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values)
        {
            return null;
        }
    }
}
