using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Renlaza.ADBT.DbPackages.Models;
using Renlaza.Common.Data;

namespace Renlaza.ADBT.DbPackages.Repositories
{
    /// <summary>
    /// Repositorio de los manifiestos de los paquetes de versiones de base de datos.
    /// </summary>
    public interface IDbPackageRepository
    {
        /// <summary>
        /// Agrega (o actualiza) la versión; lanza <see cref="Exceptions.DatabaseToolsException"/> si su dependencia no existe.
        /// </summary>
        Task Add(DbPackageModel model);

        Task<List<DbPackageModel>> List(DatabaseProviderCode provider);
    }

    /// <summary>
    /// Almacén de los archivos de los paquetes.
    /// </summary>
    public interface IDbPackageStorageRepository
    {
        Task Add(Stream input, DatabaseProviderCode provider, string version);

        Task<DbPackageStreamModel> Get(DatabaseProviderCode provider, string version);
    }
}

namespace Renlaza.ADBT.DbPackages.Services
{
    /// <summary>
    /// Servicio de paquetes de versiones de base de datos.
    /// </summary>
    public interface IDbPackageService
    {
        /// <summary>
        /// Registra un paquete subido (archivo zip con manifest.json y sus scripts).
        /// </summary>
        /// <param name="package">Contenido del archivo</param>
        /// <returns>El manifiesto registrado</returns>
        Task<DbPackageModel> Register(Stream package);
    }
}

namespace Renlaza.ADBT.Services
{
    /// <summary>
    /// Bitácora de las herramientas de base de datos.
    /// </summary>
    public interface ILoggerService
    {
        void Error(Exception exception);

        void Information(string message);
    }
}

namespace Renlaza.ADBT.Exceptions
{
    /// <summary>
    /// Códigos de error de las herramientas de base de datos.
    /// </summary>
    public enum DatabaseToolsExceptionCode
    {
        InvalidPackage = 1,
        PackageManifestNotFound = 2,
        PackageScriptNotFound = 3,
        UpdatePackageDependecyNotFound = 4,
        ProviderNotSupported = 5,
        VersionNotFound = 6,
        DowngradeNotSupported = 7
    }

    /// <summary>
    /// Error de las herramientas de base de datos.
    /// </summary>
    [Serializable]
    public class DatabaseToolsException : Renlaza.Common.CodeException<DatabaseToolsExceptionCode>
    {
        public DatabaseToolsException(DatabaseToolsExceptionCode code) : base(code)
        {
        }
    }
}
