namespace Renlaza.MultiTenant.Tenants.Repositories
{
    using Renlaza.Multitenant.Interfaces;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// define las operaciones para acciones sobre los recursos de licencia
    /// </summary>
    public interface ITenantDeployActionRepository : IAsyncRepository<TenantDeployActionInfo>
    {
        /// <summary>
        /// Consulta las acciones por cliente
        /// </summary>
        /// <param name="tenantId">Id del tenant</param>
        Task<IEnumerable<TenantDeployActionInfo>> GetByTenant(int tenantId);
    }
}
