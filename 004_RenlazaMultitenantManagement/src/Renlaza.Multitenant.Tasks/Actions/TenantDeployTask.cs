/*
 * Deploys one tenant as a task. The tenant id comes from the task parameters, and the tenant's
 * configuration is fetched through the mediator. One action record is built per pending database,
 * web application and Windows service change, and all of them are registered with
 * BeginTenantDeployCommand before any work starts. The database upgrade runs first, then the
 * websites, then the services, with remote agents doing the installs and removals. Each action's
 * status is updated as it moves through these steps. EndTenantDeployCommand always closes the run,
 * reporting success only when nothing failed.
 */
using Renlaza.ADBT.DbDeployment.Commands;
using Renlaza.ADBT.Services;
using Renlaza.Common.Exceptions;
using Renlaza.Common.Extensions;
using Renlaza.Common.Infraestructure;
using Renlaza.Common.Util;
using Renlaza.Common.ServiceModel;
using Renlaza.Multitenant;
using Renlaza.Multitenant.Exceptions;
using Renlaza.Multitenant.Interfaces;
using Renlaza.Multitenant.Entities;
using Renlaza.MultiTenant.Infraestructure;
using Renlaza.MultiTenant.Tenants;
using Renlaza.MultiTenant.Tenants.Commands;
using Renlaza.MultiTenant.Tenants.Models;
using Renlaza.MultiTenant.Tenants.Queries;
using Renlaza.MultiTenant.Tenants.Repositories;
using MediatR;
using Unity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Tasks
{
    public class TenantDeployTask : TaskContext
    {
        #region Constants

        /// <summary>
        /// TASK_NAME is a composite format string: string.Format(TASK_NAME, 7) gives
        /// "DEPLOY_TENANT_7".
        /// </summary>
        public const int DEPLOY_TASK_ID = 101;
        public const string PARAMETER_TENANT_ID = "TENANT_ID";
        public const string TASK_NAME = "DEPLOY_TENANT_{0}";
        #endregion // Constants

        #region Atributos

        /// <summary>
        /// These three fields are filled in Initialize, and every deploy, update and remove step
        /// below depends on them.
        /// </summary>
        private ILoggerService LoggerService;
        private IMediator Mediator;
        private ITenantRepository TenantRepository;

        #endregion // Atributos

        protected override void Initialize()
        {
            // The MultiTenantExtension is added to the Unity container before the three Resolve
            // calls that read from that container.
            this.Container.AddNewExtension<MultiTenantExtension>();
            this.Mediator = this.Container.Resolve<IMediator>();
            this.TenantRepository = this.Container.Resolve<ITenantRepository>();
            this.LoggerService = this.Container.Resolve<ILoggerService>();
        }

        protected override void RunTask(Dictionary<string, string> parameters)
        {
            int tenantId = 0;

            try
            {
                // When the parameters carry no TENANT_ID, the task returns without deploying or
                // logging anything.
                if (parameters.ContainsKey(PARAMETER_TENANT_ID))
                {
                    tenantId = parameters[PARAMETER_TENANT_ID].Parse<int>();
                    Logger.Message($"Tenant - {tenantId} Deploy start");

                    // The stopwatch times the whole blocking Deploy call, so the logged elapsed
                    // time covers the database, website and service steps together.
                    Stopwatch sw = Stopwatch.StartNew();
                    //Deploy cuando se realiza desde boton
                    Deploy(tenantId).Wait();
                    sw.Stop();

                    Logger.Message($"Tenant - {tenantId} Deploy finished. Elapsed {sw.Elapsed}");
                }
            }
            catch (Exception e)
            {
                // Exceptions that reach this point go to the Business policy handler instead of
                // escaping RunTask. These include a Wait failure wrapped in an AggregateException.
                ExceptionHandler.HandleException(e, PolicyType.Business, true);
            }
        }

        /// <summary>
        /// Inicio de proceso asincrono para despliegue de un tenant
        /// </summary>
        private async Task Deploy(int tenantId)
        {
            try
            {
                // The query returns the tenant's full deploy configuration: database versions,
                // applications, services and alias.
                var config = await Mediator.Send<TenantConfigurationModel>(new TenantSetupConfigurationQuery.Request()
                {
                    TenantId = tenantId
                });

                // An unknown tenant is raised as TenantUnavailable and handled by the catch below,
                // before any action record is created.
                if (config == null)
                    throw new MultitenantDeployException(DeployExceptionCode.TenantUnavailable);

                await Deploy(config);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, PolicyType.Business, true);
            }
        }

        /// <summary>
        /// Iniciar despliegue cuando já se tenga la configuracion de cliente
        /// </summary>
        /// <param name="tenantConfig"></param>
        private async Task Deploy(TenantConfigurationModel tenantConfig)
        {
            try
            {
                //Cargar listado de Acciones de despliegue
                var actions = new List<TenantDeployActionInfo>();

                //Deploy base de datos
                var dbAction = GetAction(tenantConfig);
                // GetAction returns null when no database change is needed, so in that case the
                // list starts empty.
                if (dbAction != null)
                {
                    actions.Add(dbAction);
                }

                // Lista de WebSites que tienen estado en despliegue
                var applications = tenantConfig
                    .Applications
                    .Where(x => x.DeployStatus == DeployResourceStatus.Install || x.DeployStatus == DeployResourceStatus.Remove)
                    .ToList();

                // Only resources in the Install or Remove state become actions. Their DeployStatus
                // is copied into the action, and GetFailedStatus later reads it back.
                actions.AddRange(GetActions(tenantConfig.Id, applications));

                // Lista de Windows Services que tienen estado en despliegue
                var services = tenantConfig
                    .Services
                    .Where(x => x.DeployStatus == DeployResourceStatus.Install || x.DeployStatus == DeployResourceStatus.Remove)
                    .ToList();

                // The database, application and service actions all share one list. Later lookups
                // search that same list by ResourceId, Type and ServerRoleId.
                actions.AddRange(GetActions(tenantConfig.Id, services));

                // Iniciar despliegue en base de datos
                await Mediator.Send<int>(new BeginTenantDeployCommand.Request()
                {
                    Actions = actions,
                    TenantId = tenantConfig.Id
                });

                // WebSites

                int errorCount = 0;

                // Deploy Base de datos
                await DeployDatabase(tenantConfig.Id, tenantConfig.Database?.TargetVersion, dbAction);

                // This line runs only when the database step succeeded or had no action, because
                // DeployDatabase rethrows on failure. Failures in websites and services are
                // counted here and do not stop the run.
                errorCount += DeployWebSites(tenantConfig.Alias, applications, actions);

                // Servicios Windows
                errorCount += await DeployServices(services, actions);

                // With errorCount 0 the run ends as successful. With one failed site and no other
                // failures, errorCount is 1, so IsSuccess is false.
                EndDeploy(tenantConfig.Id, errorCount <= 0);
            }
            catch (Exception ex)
            {
                // Any exception that escapes, including a failed database upgrade, still closes
                // the run, which is then recorded as not successful.
                EndDeploy(tenantConfig.Id);
                ExceptionHandler.HandleException(ex, PolicyType.Business, true);
            }
        }

        /// <summary>
        /// Despliegue de la base de datos
        /// </summary>
        /// <param name="tenantId"></param>
        private async Task DeployDatabase(int tenantId, string targetVersion, TenantDeployActionInfo action)
        {
            // A null action means the database is already at its target version or the tenant is
            // being deleted, so the step is skipped.
            if (action != null)
            {
                try
                {
                    // The action is marked Installing before the tenant is looked up, so a lookup
                    // failure is recorded against this same action.
                    UpdateAction(action.Id, DeployResourceStatus.Installing);

                    //Consulta del Tenant para determinar cadena conexion
                    var tenant = await TenantRepository
                        .Find(tenantId);

                    // A missing tenant raises ArgumentException. The catch below records it on the
                    // action and wraps it like any other upgrade failure.
                    if (tenant != null)
                    {
                        var dbCommand = new DeployDatabaseCommand.Request()
                        {
                            ConnectionString = tenant.ConnectionString,
                            Schema = tenant.Schema,
                            TargetVersion = targetVersion,
                            LoggerService = this.LoggerService
                        };
                        // The tenant's own connection string and schema are used, so the upgrade
                        // targets that tenant's database and not the management context.
                        await this.Mediator.Send(dbCommand);
                        UpdateAction(action.Id, DeployResourceStatus.Installed);
                    }
                    else
                        throw new ArgumentException("Tenant not found", nameof(tenantId));
                }
                catch (Exception ex)
                {
                    UpdateAction(action, ex);
                    // Rethrowing as DbUpgradeFailed aborts Deploy before websites and services
                    // run, and its catch ends the deploy as failed.
                    throw new MultitenantDeployException(DeployExceptionCode.DbUpgradeFailed, ex);
                }
            }
        }

        private async Task<int> DeployServices(List<TenantWindowsServiceInfo> services, List<TenantDeployActionInfo> actions)
        {
            int errorCount = 0;
            TenantDeployActionInfo action = null;
            foreach (var service in services)
            {
                try
                {
                    // The action is matched on ResourceId, Type and ServerRoleId together, because
                    // one service can appear once per server role. SingleOrDefault throws when
                    // more than one action matches.
                    action = actions.SingleOrDefault(x => x.ResourceId == service.Id && x.Type == DeployResourceType.WindowsService && x.ServerRoleId == service.ServerRoleId);
                    // InstallFailed is handled like Install, so a service left failed by an
                    // earlier run is installed again.
                    if (service.DeployStatus == DeployResourceStatus.Install ||
                        service.DeployStatus == DeployResourceStatus.InstallFailed)
                    {
                        UpdateAction(action.Id, DeployResourceStatus.Installing);
                        // Ejecutar instalación
                        await new ConfigurationClient(service.UrlAgent).Invoke(proxy => proxy.CreateWindowsService(
                            new WindowsServiceConfig()
                            {
                                DisplayName = service.DisplayName,
                                FileName = service.FileName,
                                Name = service.Name,
                                Parameters = service.Parameters,
                                Path = service.Path
                            }));
                        UpdateAction(action.Id, DeployResourceStatus.Installed);
                    }
                    else if (service.DeployStatus == DeployResourceStatus.Remove ||
                        service.DeployStatus == DeployResourceStatus.RemoveFailed)
                    {
                        UpdateAction(action.Id, DeployResourceStatus.Removing);
                        // Ejecutar remover
                        await new ConfigurationClient(service.UrlAgent).Invoke(proxy => proxy.RemoveWindowsService(service.Name));
                        // A successful removal deletes the action record through RemoveAction
                        // instead of setting a final status.
                        RemoveAction(action.Id, DeployResourceType.WindowsService);
                    }
                }
                catch (Exception ex)
                {
                    // A failure is counted, recorded on the action with its exception text, and
                    // handled. The loop then continues with the next service.
                    errorCount++;
                    UpdateAction(action, ex);
                    ExceptionHandler.HandleException(ex, PolicyType.Business, true);
                }
            }
            return errorCount;
        }

        private int DeployWebSites(string tenantAlias, List<TenantApplicationInfo> applications, List<TenantDeployActionInfo> actions)
        {
            int errorCount = 0;
            Mutex mtx = null;
            bool hasHandle = false;
            try
            {
                // The "Global\\" prefix makes this a named mutex visible across sessions, so
                // website deploys of this task type are serialized machine-wide.
                mtx = new Mutex(false, "Global\\" + GetType().FullName);
                if (mtx.WaitOne())
                {
                    hasHandle = true;
                    // Blocking with .Result keeps the code on the thread that owns the mutex.
                    // ReleaseMutex must be called from that thread, and an await could resume
                    // elsewhere.
                    errorCount = WebSitesDeploy(tenantAlias, applications, actions).Result;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, PolicyType.Business, true);
            }
            finally
            {
                if (mtx != null)
                {
                    // ReleaseMutex is called only after WaitOne succeeded, because releasing a
                    // mutex this thread does not own throws.
                    if (hasHandle)
                    {
                        mtx.ReleaseMutex();
                    }
                    mtx.Dispose();
                }
            }
            return errorCount;
        }

        /// <summary>
        /// A run is reported as failed unless a caller passes isSuccess as true.
        /// </summary>
        private void EndDeploy(int tenantId, bool isSuccess = false)
        {
            if (isSuccess)
            {
                this.Mediator.Send<int>(new EndTenantDeployCommand.Request()
                {
                    IsSuccess = true,
                    TenantId = tenantId
                })
                    .Wait();
            }
            else
            {
                this.Mediator.Send<int>(new EndTenantDeployCommand.Request()
                {
                    IsSuccess = false,
                    TenantId = tenantId
                })
                    .Wait();
            }
        }

        /// <summary>
        /// Set TenantDeployAction info
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        private TenantDeployActionInfo GetAction(TenantConfigurationModel config)
        {
            TenantDeployActionInfo action = null;

            var dbInfo = config.Database;

            // A database action is created only when database info exists and the tenant is not
            // being deleted. For example, CurrentVersion "1.2" with TargetVersion "1.3" yields an
            // Install action, while equal versions yield null.
            if (dbInfo != null && config.Status != TenantStatusCode.Deleting)
            {
                if (!string.Equals(dbInfo.CurrentVersion, dbInfo.TargetVersion))
                {
                    action = new TenantDeployActionInfo()
                    {
                        ResourceId = 1, // Database
                        Type = DeployResourceType.Database,
                        DeployStatus = DeployResourceStatus.Install
                    };
                }
            }
            return action;
        }
        /// <summary>
        /// Get TenantDeployAction info for application
        /// </summary>
        /// <param name="applications"></param>
        /// <returns></returns>
        private List<TenantDeployActionInfo> GetActions(int tenantId, List<TenantApplicationInfo> applications)
        {
            // A null or empty list yields an empty list, so AddRange in Deploy needs no null
            // check.
            List<TenantDeployActionInfo> actions = new List<TenantDeployActionInfo>();
            if (applications != null && applications.Any())
            {
                actions.AddRange(applications.Select(x =>
                        new TenantDeployActionInfo()
                        {
                            ResourceId = x.Id,
                            ServerRoleId = x.ServerRoleId,
                            TenantId = tenantId,
                            DeployStatus = x.DeployStatus,
                            Type = DeployResourceType.WebApplication
                        })
                    );
            }
            return actions;
        }

        /// <summary>
        /// Get TenantDeployAction info for windows services
        /// </summary>
        /// <param name="services"></param>
        /// <returns></returns>
        private List<TenantDeployActionInfo> GetActions(int tenantId, List<TenantWindowsServiceInfo> services)
        {
            // Works like the application overload, producing actions of type WindowsService.
            List<TenantDeployActionInfo> actions = new List<TenantDeployActionInfo>();
            if (services != null && services.Any())
            {
                actions.AddRange(services.Select(x =>
                        new TenantDeployActionInfo()
                        {
                            ResourceId = x.Id,
                            ServerRoleId = x.ServerRoleId,
                            TenantId = tenantId,
                            DeployStatus = x.DeployStatus,
                            Type = DeployResourceType.WindowsService
                        })
                    );
            }
            return actions;
        }
        /// <summary>
        /// Eliminar registro de despliegue <see cref="TenantDeployActionInfo"/> combinado con <see cref="TenantWindowsServiceInfo"/> o <see cref="TenantApplicationInfo"/>
        /// </summary>
        /// <param name="actionId"></param>
        /// <param name="type"></param>
        private void RemoveAction(int actionId, DeployResourceType type)
        {
            // The call blocks until the mediator finishes deleting the action record.
            this.Mediator
                .Send<bool>(new RemoveDeployAction.Request()
                {
                    ActionId = actionId,
                    Type = type
                }).Wait();
        }

        private DeployResourceStatus GetFailedStatus(TenantDeployActionInfo action)
        {
            // Remove and RemoveFailed map to RemoveFailed, and every other status maps to
            // InstallFailed. For example, an action created as Install that fails becomes
            // InstallFailed.
            var status = DeployResourceStatus.InstallFailed;
            switch (action.DeployStatus)
            {
                case DeployResourceStatus.Remove:
                case DeployResourceStatus.RemoveFailed:
                    status = DeployResourceStatus.RemoveFailed;
                    break;
            }
            return status;
        }
        /// <summary>
        /// Metodo encargado de actualizar la acción actual del despliegue con el error
        /// </summary>
        /// <param name="action"></param>
        /// <param name="ex"></param>
        private void UpdateAction(TenantDeployActionInfo action, Exception ex)
        {
            // ex.ToString() is stored as the error, so the recorded text includes the exception
            // type, message and stack trace.
            var status = GetFailedStatus(action);
            UpdateAction(action.Id, status, ex.ToString());
        }
        /// <summary>
        /// Modificar estado de Acción de despliegue
        /// </summary>
        /// <param name="status"></param>
        private void UpdateAction(int actionId, DeployResourceStatus status, string error = null)
        {
            // The call waits for the mediator, so each status change is saved before the next
            // deploy step begins. Status-only updates leave error as null.
            this.Mediator
                .Send<int>(new SetDeployActionCommand.Request()
                {
                    Id = actionId,
                    Status = status,
                    Error = error
                }).Wait();
        }

        /// <summary>
        /// Proceso de copia del sistema y set nuevos parametros al sistema
        /// </summary>
        private async Task<int> WebSitesDeploy(string tenantAlias, List<TenantApplicationInfo> applications, List<TenantDeployActionInfo> actions)
        {
            int errorCount = 0;
            foreach (var site in applications)
            {
                // The action is matched on ResourceId, Type and ServerRoleId, the same keys used
                // when the action was built in GetActions.
                var action = actions
                    .SingleOrDefault(x => x.ResourceId == site.Id && x.Type == DeployResourceType.WebApplication && x.ServerRoleId == site.ServerRoleId);
                try
                {
                    // InstallFailed is handled like Install, so a site that failed in an earlier
                    // run is created again.
                    if (site.DeployStatus == DeployResourceStatus.Install ||
                        site.DeployStatus == DeployResourceStatus.InstallFailed)
                    {
                        UpdateAction(action.Id, DeployResourceStatus.Installing);
                        // Criar aplicación web en iis
                        await new ConfigurationClient(site.UrlAgent).Invoke(proxy => proxy.CreateWebSite(
                                new WebSiteConfig() { Path = site.Path, PoolName = site.PoolName, Name = site.Name, SiteName = site.SiteName, TenantAlias = tenantAlias }
                            )
                        );
                        UpdateAction(action.Id, DeployResourceStatus.Installed);
                    }
                    else if (site.DeployStatus == DeployResourceStatus.Remove ||
                        site.DeployStatus == DeployResourceStatus.RemoveFailed)
                    {
                        UpdateAction(action.Id, DeployResourceStatus.Removing);
                        // Eliminar la aplicación web en iis
                        await new ConfigurationClient(site.UrlAgent)
                            .Invoke(proxy => proxy.RemoveWebSite(new WebSiteConfig()
                            {
                                Name = site.Name,
                                SiteName = site.SiteName,
                                TenantAlias = tenantAlias
                            }));
                        // A removed site's action record is deleted instead of being marked with a
                        // final status.
                        RemoveAction(action.Id, DeployResourceType.WebApplication);
                    }
                }
                catch (Exception ex)
                {
                    // A failed site is counted and recorded, and the loop moves on, so one bad
                    // site does not stop the others.
                    errorCount++;
                    UpdateAction(action, ex);
                    ExceptionHandler.HandleException(ex, PolicyType.Business, true);
                }
            }
            return errorCount;
        }
    }
}
