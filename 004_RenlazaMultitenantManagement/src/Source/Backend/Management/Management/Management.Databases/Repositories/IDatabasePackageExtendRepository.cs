namespace Renlaza.MultiTenant.Databases.Repositories
{
    using Renlaza.ADBT.DbPackages.Repositories;
    using System.Threading.Tasks;

    /// <summary>
    /// Interface que define las operaciones para obtener un paquete scripts para una determinada versión
    /// </summary>
    public interface IDatabasePackageExtendRepository : IDbPackageStorageRepository
    {
        /// <summary>
        /// Obtiene el paquete de base de datos
        /// </summary>
        /// <param name="versionId">Id de la versión de base de datos</param>
        Task<DatabaseVersionPackageInfo> Get(int versionId);
    }
}
