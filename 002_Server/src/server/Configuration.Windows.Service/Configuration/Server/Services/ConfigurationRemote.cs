using Renlaza.Configuration.Infraestructure;
using Renlaza.Configuration.Server.Commands;
using Renlaza.Multitenant.Entities;
using Renlaza.Multitenant.Interfaces;
using Renlaza.Multitenant.Server;
using MediatR;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Renlaza.Configuration.Server.Services
{
    /// <summary>
    /// Servicio del agente que atiende las llamadas del back end: cada operación envía el comando del agente.
    /// Los errores de los comandos se devuelven como fallos SOAP con el mensaje de la excepción
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, Namespace = Namespaces.WebServices)]
    public class ConfigurationRemote : IConfigurationRemote
    {
        private readonly IMediator Mediator;

        public ConfigurationRemote(IMediator mediator)
        {
            this.Mediator = mediator;
        }

        /// <summary>
        /// Crea la aplicación web del tenant
        /// </summary>
        public Task CreateWebSite(WebSiteConfig config)
        {
            return Send(() => Mediator.Send(new CreateWebAppCommand.Request
            {
                Name = config.Name,
                Path = config.Path,
                PoolName = config.PoolName,
                SiteName = config.SiteName,
                TenantAlias = config.TenantAlias
            }));
        }

        /// <summary>
        /// Instala (o actualiza) y arranca el servicio windows
        /// </summary>
        public Task CreateWindowsService(WindowsServiceConfig config)
        {
            return Send(() => Mediator.Send(new InstallWindowsServiceCommand.Request
            {
                DisplayName = config.DisplayName,
                FileName = config.FileName,
                Parameters = config.Parameters,
                Path = config.Path,
                ServiceName = config.Name
            }));
        }

        /// <summary>
        /// Obtiene el estado de cada servicio indicado (valores de WindowsServiceStatusCode; Unknown si no está instalado)
        /// </summary>
        public async Task<Dictionary<string, int>> GetServicesStatus(List<string> serviceNames)
        {
            var result = new Dictionary<string, int>();

            await Send(() => Task.Run(() =>
            {
                foreach (var serviceName in serviceNames ?? new List<string>())
                {
                    using (var service = ServiceControllerExt.GetService(serviceName))
                    {
                        result[serviceName] = service == null ? (int)WindowsServiceStatusCode.Unknown : (int)service.Status;
                    }
                }
            }));

            return result;
        }

        /// <summary>
        /// Pausa el servicio windows
        /// </summary>
        public Task PauseWindowsService(string serviceName)
        {
            return Send(() => Mediator.Send(new PauseWindowsServiceCommand.Request { ServiceName = serviceName }));
        }

        /// <summary>
        /// Elimina la aplicación web del tenant
        /// </summary>
        public Task RemoveWebSite(WebSiteConfig config)
        {
            return Send(() => Mediator.Send(new DeleteWebAppCommand.Request
            {
                Name = config.Name,
                SiteName = config.SiteName,
                TenantAlias = config.TenantAlias
            }));
        }

        /// <summary>
        /// Detiene y desinstala el servicio windows
        /// </summary>
        public Task RemoveWindowsService(string serviceName)
        {
            return Send(() => Mediator.Send(new RemoveWindowsServiceCommand.Request { ServiceName = serviceName }));
        }

        /// <summary>
        /// Arranca el servicio windows
        /// </summary>
        public Task StartWindowsService(string serviceName)
        {
            return Send(() => Mediator.Send(new StartWindowsServiceCommand.Request { ServiceName = serviceName }));
        }

        /// <summary>
        /// Detiene el servicio windows
        /// </summary>
        public Task StopWindowsService(string serviceName)
        {
            return Send(() => Mediator.Send(new StopWindowsServiceCommand.Request { ServiceName = serviceName }));
        }

        /// <summary>
        /// Ejecuta la operación y convierte su error en un fallo SOAP (código: tipo de la excepción; motivo: su mensaje)
        /// </summary>
        private static async Task Send(Func<Task> operation)
        {
            try
            {
                await operation();
            }
            catch (FaultException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new FaultException(new FaultReason(exception.Message), FaultCode.CreateSenderFaultCode(exception.GetType().Name, Namespaces.WebServices));
            }
        }
    }
}
