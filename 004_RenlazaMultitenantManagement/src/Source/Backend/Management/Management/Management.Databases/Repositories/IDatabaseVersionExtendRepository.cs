namespace Renlaza.MultiTenant.Databases.Repositories
{
    using Renlaza.ADBT.DbPackages.Repositories;
    using Renlaza.Common.Entities;
    using Renlaza.Common.Data;
    using Renlaza.MultiTenant.Databases.Models;
    using System.Threading.Tasks;

    /// <summary>
    /// Repositorio de versiones de base de datos
    /// </summary>
    public interface IDatabaseVersionExtendRepository : IDbPackageRepository
    {
        /// <summary>
        /// Obtiene la información de detalle de la versión de base de datos
        /// </summary>
        /// <param name="provider">Proveedor de versiones de base de datos</param>
        /// <param name="version">Número de versión</param>
        Task<DatabaseVersionDetailModel> GetDetail(DatabaseProviderCode provider, string version);

        /// <summary>
        /// Busca la lista de versiones de bases de datos
        /// </summary>
        /// <param name="search">Información con filtros para buscar información de Version de Base de datos.</param>
        Task<ListDataInfo<DatabaseVersionInfo>> Search(BasicSearchInfo search);
    }
}
