namespace Renlaza.MultiTenant.Tenants.Repositories
{
    using Renlaza.Multitenant.Interfaces;
    using System.Threading.Tasks;

    /// <summary>
    /// Define las operaciones para tenant
    /// </summary>
    public interface ITenantRepository : IAsyncRepository<TenantInfo>
    {
        /// <summary>
        /// Busca información de un tenant por alias
        /// </summary>
        /// <param name="alias">Alias del tenant</param>
        Task<TenantInfo> GetByAlias(string alias);
    }
}
