// Host del agente: hace la parte del servicio Windows (su arranque y su parada), que aquí se ejecuta como programa
// de consola. Arma el contenedor del agente, registra su servidor en la base de datos de administración y atiende
// IConfigurationRemote por SOAP (BasicHttpBinding) en la dirección del agente.
using log4net;
using log4net.Config;
using Renlaza.Configuration.Server.Commands;
using Renlaza.Configuration.Server.Services;
using Renlaza.Multitenant;
using Renlaza.Multitenant.Entities;
using Renlaza.Multitenant.Interfaces;
using MediatR;
using Stubs.ServiceModel;
using System;
using System.Configuration;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using Unity.Lifetime;

namespace Renlaza.Configuration
{
    /// <summary>
    /// Servicio windows de configuración del servidor (el agente)
    /// </summary>
    public sealed class ConfigurationWindowsService : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConfigurationWindowsService));

        /// <summary>
        /// Host SOAP de IConfigurationRemote
        /// </summary>
        private readonly ServiceHost Host;

        private ConfigurationWindowsService(IUnityContainer container, ServiceHost host, int serverId)
        {
            this.Container = container;
            this.Host = host;
            this.ServerId = serverId;
        }

        /// <summary>
        /// Contenedor del agente
        /// </summary>
        public IUnityContainer Container { get; }

        /// <summary>
        /// Identificador con el que se registró el servidor
        /// </summary>
        public int ServerId { get; }

        /// <summary>
        /// Arranca el agente: registra el servidor y abre el servicio SOAP en la dirección del agente
        /// </summary>
        /// <param name="serverName">Nombre del servidor</param>
        /// <param name="agentUrl">Dirección del agente (http://host:puerto/ruta), la que se registra y en la que atiende</param>
        /// <param name="serverConfigurationFile">Archivo donde se guarda el registro del servidor</param>
        public static async Task<ConfigurationWindowsService> Start(string serverName, string agentUrl, string serverConfigurationFile)
        {
            var container = new UnityContainer().AddNewExtension<MultitenantCommonContainerExtension>();
            container.RegisterInstance<IServerConfigurationService>(new ServerConfigurationService(serverConfigurationFile), new ContainerControlledLifetimeManager());

            var mediator = container.Resolve<IMediator>();
            var register = await container.Resolve<IServerConfigurationService>().GetRegister();
            var serverId = await mediator.Send(new RegisterServerCommand.Request
            {
                Id = register?.ServerId,
                Name = serverName,
                ServiceHostName = agentUrl
            });
            Log.Info($"Servidor {serverName} registrado con el id {serverId}");

            var host = new ServiceHost(new ConfigurationRemote(mediator), new Uri(agentUrl));
            host.AddServiceEndpoint(typeof(IConfigurationRemote), new BasicHttpBinding { Namespace = Namespaces.WebServices }, "");
            host.Description.Behaviors.Add(new TaskOperationBehavior());
            host.Description.Behaviors.Add(new WebFaultBehavior());
            OpenOnItsOwnThread(host);
            Log.Info($"Agente atendiendo en {agentUrl}");

            return new ConfigurationWindowsService(container, host, serverId);
        }

        /// <summary>
        /// Abre el host en un hilo propio: el canal de Mono deja, al abrirse, una transacción propia como transacción
        /// actual del hilo que lo abre (y la completa al cerrarse), lo que impediría a ese hilo abrir conexiones
        /// a la base de datos
        /// </summary>
        private static void OpenOnItsOwnThread(ServiceHost host)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    host.Open();
                }
                catch (Exception exception)
                {
                    error = exception;
                }
            });
            thread.Start();
            thread.Join();

            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Detiene el agente
        /// </summary>
        public void Dispose()
        {
            try
            {
                Host.Close();
            }
            catch (Exception)
            {
                Host.Abort();
            }

            Container.Dispose();
        }

        /// <summary>
        /// Arranca el agente con la configuración del programa y lo mantiene en marcha hasta Ctrl+C
        /// </summary>
        public static int Main(string[] args)
        {
            BasicConfigurator.Configure();

            var settings = ConfigurationManager.AppSettings;
            var serverName = string.IsNullOrWhiteSpace(settings["ServerName"]) ? Environment.MachineName : settings["ServerName"];

            ConfigurationWindowsService service;
            try
            {
                service = Start(serverName, settings["AgentUrl"], settings["ServerConfigurationFile"]).GetAwaiter().GetResult();
            }
            catch (Exception exception)
            {
                Log.Error("No se pudo arrancar el agente", exception);
                return 1;
            }

            using (service)
            {
                Console.WriteLine($"Server {serverName} registered with id {service.ServerId}; agent listening on {settings["AgentUrl"]} (Ctrl+C stops it)");

                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.WaitOne();
            }

            return 0;
        }
    }
}
