/*
 * Configures a Unity container for tenant administration. It first makes sure the common
 * multitenant extension is present, then registers the MultiTenantContext factory, the
 * database-version and package repositories, the package service, the database client factory, the
 * license URI resolver and the logger. It also registers the tenant deploy task with Worker under
 * its task id. Container-controlled entries give one instance for the container's lifetime, while
 * per-resolve entries give one instance per Resolve call graph.
 */
namespace Renlaza.MultiTenant
{
    using Renlaza.ADBT.DbDeployment.Factories;
    using Renlaza.ADBT.DbPackages.Repositories;
    using Renlaza.ADBT.DbPackages.Services;
    using Renlaza.ADBT.Infrastructure.DbPackages.Services;
    using Renlaza.ADBT.Services;
    using Renlaza.Common.Infraestructure;
    using Renlaza.Common.Modules;
    using Renlaza.Multitenant;
    using Renlaza.Multitenant.Interfaces;
    using Renlaza.Multitenant.Services;
    using Renlaza.MultiTenant.Databases.Repositories;
    using Renlaza.MultiTenant.Infraestructure;
    using Renlaza.MultiTenant.Infraestructure.Data;
    using Renlaza.MultiTenant.Infraestructure.Data.Repositories;
    using Renlaza.MultiTenant.Tasks;
    using System.Data.Entity.Infrastructure;
    using Unity;
    using Unity.Extension;
    using Unity.Lifetime;

    /// <summary>
    /// Extensor del contenedor Unity para la administración de clientes (tenants): agrega el de multitenant
    /// (servidores, repositorios y manejadores por convención, mediador) y registra los contextos, los repositorios
    /// de paquetes de base de datos, el resolvedor del servicio de licencias y la bitácora de esta librería
    /// </summary>
    public class MultiTenantExtension : UnityContainerExtension
    {
        /// <summary>
        /// Unity runs this when the extension is added to a container.
        /// </summary>
        protected override void Initialize()
        {
            // Configure returns null when the extension is absent, so it is added only once even
            // if several extensions depend on it.
            if (Container.Configure<MultitenantCommonContainerExtension>() == null)
            {
                Container.AddNewExtension<MultitenantCommonContainerExtension>();
            }

            // DatabaseVersionsRepository serves three registrations: itself,
            // IDatabaseVersionExtendRepository and IDbPackageRepository.
            // DatabaseVersionScriptRepository serves both script-storage interfaces.
            Container
                .RegisterType<IDbContextFactory<MultiTenantContext>, DbContextFactory<MultiTenantContext>>(new ContainerControlledLifetimeManager())
                .RegisterType<DatabaseVersionsRepository>(new PerResolveLifetimeManager())
                .RegisterType<IDatabaseVersionExtendRepository, DatabaseVersionsRepository>(new PerResolveLifetimeManager())
                .RegisterType<IDbPackageRepository, DatabaseVersionsRepository>(new PerResolveLifetimeManager())
                .RegisterType<IDatabasePackageExtendRepository, DatabaseVersionScriptRepository>(new PerResolveLifetimeManager())
                .RegisterType<IDbPackageStorageRepository, DatabaseVersionScriptRepository>(new PerResolveLifetimeManager())
                .RegisterType<IDbPackageService, DbPackageService>(new PerResolveLifetimeManager())
                .RegisterType<IDbClientFactory, DbClientFactory>(new ContainerControlledLifetimeManager())
                .RegisterType<ILicenseUriResolver, LicenseUriResolver>(new ContainerControlledLifetimeManager())
                .RegisterType<ILoggerService, MultitenantLogger>(new ContainerControlledLifetimeManager());

            // Worker.Register links DEPLOY_TASK_ID to the TenantDeployTask type. It runs on every
            // Initialize, which is once per container that gets this extension.
            Worker.Register(TenantDeployTask.DEPLOY_TASK_ID, typeof(TenantDeployTask));
        }
    }
}
