namespace Renlaza.Multitenant.WS
{
    using Renlaza.Multitenant.Entities;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Unity;
    using Unity.Lifetime;

    /// <summary>
    /// Configuración de conexion wcf
    /// </summary>
    public class WcfConfiguration
    {
        /// <summary>
        /// Objeto de sincronizacion
        /// </summary>
        private static readonly object sync = new object();

        /// <summary>
        /// Instancia singleton
        /// </summary>
        private static volatile WcfConfiguration instance;

        /// <summary>
        /// Contenedor unity
        /// </summary>
        private readonly IUnityContainer Container;

        /// <summary>
        /// Inicializa una nueva instancia de la clase
        /// </summary>
        private WcfConfiguration()
        {
            this.Container = new UnityContainer();
            // Must follow the container assignment, because Initialize registers both bindings
            // into that container.
            this.Initialize();
        }

        /// <summary>
        /// Obtiene la instancia singleton
        /// </summary>
        public static WcfConfiguration Instance
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the instance exists,
                // and the inner check stops a thread that waited on the lock from building a
                // second one.
                if (instance == null)
                {
                    lock (sync)
                    {
                        if (instance == null)
                        {
                            instance = new WcfConfiguration();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Obtiene la configuración http
        /// </summary>
        public Binding HttpBinding
        {
            // The registration key is the enum member's name, used identically when registering
            // and resolving.
            get { return this.Container.Resolve<Binding>(BindingType.Http.ToString()); }
        }

        /// <summary>
        /// Obtiene la configuración https
        /// </summary>
        public Binding HttpsBinding
        {
            get { return this.Container.Resolve<Binding>(BindingType.Https.ToString()); }
        }

        /// <summary>
        /// Inicializa la configuración
        /// </summary>
        protected void Initialize()
        {
            // Each binding is registered once with a container-controlled lifetime, so every
            // resolve returns the same shared Binding object.
            this.Container.RegisterInstance<Binding>(BindingType.Http.ToString(), new BasicHttpBinding()
            {
                Namespace = Namespaces.WebServices
            }, new ContainerControlledLifetimeManager());
            this.Container.RegisterInstance<Binding>(BindingType.Https.ToString(), new BasicHttpsBinding(BasicHttpsSecurityMode.Transport), new ContainerControlledLifetimeManager());
        }

        private enum BindingType
        {
            Http,

            Https
        }
    }
}
