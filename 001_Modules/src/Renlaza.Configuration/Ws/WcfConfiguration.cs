/*
 * Builds and holds the WCF bindings and the REST endpoint behavior used by the configuration
 * site's services. A lazily created singleton owns a private Unity container, and its constructor
 * registers six named bindings and one WebHttpBehavior. Each property resolves one of those
 * registrations by name. Because every registration uses a container-controlled lifetime, repeated
 * reads of a property hand back the same binding or behavior object.
 */
using Renlaza.Configuration.Identity.AuthProvider.Models;
using Renlaza.Multitenant.Entities;
using Unity;
using Unity.Lifetime;
using System.Net.Http;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Text;
using System.Web;
using System.Web.Security;

namespace Renlaza.Configuration.Ws
{
    /// <summary>
    /// Contiene la configuración para los servicios de wcf del sitio configuration.
    /// </summary>
    public class RestConfiguration
    {
        /// <summary>
        /// Lock object for creating the singleton; instance is volatile so that a thread reading it
        /// outside the lock sees a fully published value.
        /// </summary>
        private static readonly object sync = new object();
        private static volatile RestConfiguration instance;
        private readonly IUnityContainer Container;

        #region Singleton

        /// <summary>
        /// Oculta el constructor de la clase.
        /// </summary>
        private RestConfiguration()
        {
            Container = new UnityContainer();

            // Initialize must run here because the binding properties resolve named registrations
            // that exist only after it has filled the container.
            Initialize();
        }

        /// <summary>
        /// Obtiene una instancia unica del objeto.
        /// </summary>
        public static RestConfiguration Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (sync)
                    {
                        // The second null check inside the lock stops a thread that waited on the
                        // lock from building a second instance after another thread already did.
                        if (instance == null)
                        {
                            instance = new RestConfiguration();
                        }
                    }
                }

                return instance;
            }
        }

        #endregion Singleton

        #region Bindings

        /// <summary>
        /// Obtiene el binding para http json.
        /// </summary>
        public Binding HttpJsonBinding => Container.Resolve<Binding>(BindingType.HttpJson.ToString());

        /// <summary>
        /// Obtiene el binding para http mtom.
        /// </summary>
        public Binding HttpMtomBinding => Container.Resolve<Binding>(BindingType.HttpMtom.ToString());

        /// <summary>
        /// Obtiene el binding para https json.
        /// </summary>
        public Binding HttpsJsonBinding => Container.Resolve<Binding>(BindingType.HttpsJson.ToString());

        /// <summary>
        /// Obtiene el binding para https mtom.
        /// </summary>
        public Binding HttpsMtomBinding => Container.Resolve<Binding>(BindingType.HttpsMtom.ToString());

        /// <summary>
        /// Obtiene el binding para https texto.
        /// </summary>
        public Binding HttpsTextBinding => Container.Resolve<Binding>(BindingType.HttpsText.ToString());

        /// <summary>
        /// Obtiene el binding para http texto.
        /// </summary>
        public Binding HttpTextBinding => Container.Resolve<Binding>(BindingType.HttpText.ToString());

        /// <summary>
        /// Obtiene la configuración de rest.
        /// </summary>
        public IEndpointBehavior RestBehavior => Container.Resolve<WebHttpBehavior>();

        #endregion Bindings

        #region Private

        /// <summary>
        /// The properties and Initialize both use these member names, converted to strings, as
        /// registration keys, so renaming a member changes both sides together.
        /// </summary>
        private enum BindingType
        {
            HttpText,
            HttpsText,
            HttpMtom,
            HttpsMtom,
            HttpJson,
            HttpsJson
        }       

        /// <summary>
        /// Inicializar los bindings de wcf con sus configuraciones.
        /// </summary>
        protected void Initialize()
        {
            // Both transports stream messages with a 65535-byte buffer and leave addressing
            // automatic.
            var httpTransport = new HttpTransportBindingElement
            {
                TransferMode = TransferMode.Streamed,
                ManualAddressing = false,
                MaxBufferSize = 65535,
                MaxReceivedMessageSize = 4294967295
            };

            var httpsTransport = new HttpsTransportBindingElement()
            {
                TransferMode = TransferMode.Streamed,
                ManualAddressing = false,
                MaxBufferSize = 65535,
                MaxReceivedMessageSize = int.MaxValue
            };

            // Binding para tipo Mtom
            var mtomMessage = new MtomMessageEncodingBindingElement(MessageVersion.Soap12, Encoding.UTF8);
            // The MTOM encoder lifts only the string-content quota and the text encoder only the
            // array-length quota; both use SOAP 1.2 and UTF-8.
            mtomMessage.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            // Binding para tipo texto
            var textMessage = new TextMessageEncodingBindingElement(MessageVersion.Soap12, Encoding.UTF8);
            textMessage.ReaderQuotas.MaxArrayLength = int.MaxValue;


            // The text and MTOM encoders and the two transports are each shared by two
            // CustomBindings, and each binding lists its encoder before its transport, which WCF
            // requires of a binding stack.
            Container.RegisterInstance<Binding>(BindingType.HttpText.ToString(), new CustomBinding(new BindingElement[] { textMessage, httpTransport }), new ContainerControlledLifetimeManager());

            Container.RegisterInstance<Binding>(BindingType.HttpsText.ToString(), new CustomBinding(new BindingElement[] { textMessage, httpsTransport }), new ContainerControlledLifetimeManager());

            Container.RegisterInstance<Binding>(BindingType.HttpMtom.ToString(), new CustomBinding(new BindingElement[] { mtomMessage, httpTransport }), new ContainerControlledLifetimeManager());

            Container.RegisterInstance<Binding>(BindingType.HttpsMtom.ToString(), new CustomBinding(new BindingElement[] { mtomMessage, httpsTransport }), new ContainerControlledLifetimeManager());

            // The JSON bindings are WebHttpBindings; the HTTPS one differs only in its transport
            // security mode.
            Container.RegisterInstance<Binding>(BindingType.HttpJson.ToString(), new WebHttpBinding(), new ContainerControlledLifetimeManager());

            Container.RegisterInstance<Binding>(BindingType.HttpsJson.ToString(), new WebHttpBinding()
            {
                Security = new WebHttpSecurity()
                {
                    Mode = WebHttpSecurityMode.Transport
                }
            }, new ContainerControlledLifetimeManager());

            // This is registered without a name, so RestBehavior resolves it by type; it enables
            // the generated help page and answers in JSON unless an operation says otherwise.
            Container.RegisterInstance<WebHttpBehavior>(new WebHttpBehavior()
            {
                HelpEnabled = true,
                DefaultOutgoingResponseFormat = WebMessageFormat.Json
            }, new ContainerControlledLifetimeManager());
        }

        #endregion Private
    }
}
