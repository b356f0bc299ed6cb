using Renlaza.Common.Util;
using Renlaza.MultiTenant.Tenants;
using Renlaza.MultiTenant.Tenants.Repositories;
using System.Data.Entity.Infrastructure;

namespace Renlaza.MultiTenant.Infraestructure.Data.Repositories
{
    /// <summary>
    /// Clase tipo repositorio que manejar las tareas de despliegue
    /// </summary>
    internal class DeployTaskRepository : AsyncRepositoryBase<TenantDeployInfo, MultiTenantContext>, ITenantDeployTaskRepository
    {
        /// <summary>
        /// Inicializa la clase <see cref="DeployTaskRepository"/>
        /// </summary>
        /// <param name="contextFactory">Clase que contiene las propiedades basicas de un repositorio de tipo principal</param>
        public DeployTaskRepository(IDbContextFactory<MultiTenantContext> contextFactory) : base(contextFactory)
        { }
    }
}
