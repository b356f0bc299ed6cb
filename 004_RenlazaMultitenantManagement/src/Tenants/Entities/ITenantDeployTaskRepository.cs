namespace Renlaza.MultiTenant.Tenants.Repositories
{
    using Renlaza.Multitenant.Interfaces;

    /// <summary>
    /// Repositorio de los despliegues de los clientes
    /// </summary>
    public interface ITenantDeployTaskRepository : IAsyncRepository<TenantDeployInfo>
    {
    }
}
