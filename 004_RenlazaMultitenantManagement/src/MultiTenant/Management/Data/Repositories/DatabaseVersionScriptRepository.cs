using Renlaza.ADBT.DbPackages.Models;
using Renlaza.ADBT.DbPackages.Repositories;
using Renlaza.Common.Data;
using Renlaza.Common.Exceptions;
using Renlaza.Common.Util;
using Renlaza.MultiTenant.Databases;
using Renlaza.MultiTenant.Databases.Repositories;
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Infraestructure.Data.Repositories
{
    /// <summary>
    /// Repositorio para obtener información sobre los scripts de versiones de bases de datos
    /// </summary>
    class DatabaseVersionScriptRepository : AsyncRepositoryBase<DatabaseVersionPackageInfo, MultiTenantContext>, IDatabasePackageExtendRepository, IDbPackageStorageRepository
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="contextFactory">Factoria de contextos de entity</param>
        public DatabaseVersionScriptRepository(IDbContextFactory<MultiTenantContext> contextFactory) : base(contextFactory)
        {
        }

        /// <summary>
        /// Agrega los bytes de una archivo.
        /// </summary>
        /// <param name="input">Flujo de entrada del archivo.</param>
        /// <param name="provider">Proveedor de la base de datos</param>
        /// <param name="version">Versión de la base de datos.</param>
        public async Task Add(Stream input, DatabaseProviderCode provider, string version)
        {
            try
            {
                DatabaseVersionInfo currentVersion;

                using (MultiTenantContext context = CreateContext())
                {
                    // A package can only attach to an existing version row. If no version matches
                    // provider and version, the method stores nothing and raises no error.
                    currentVersion = await context.DatabaseVersion.FirstOrDefaultAsync(x => x.Provider == provider && x.Version == version);
                }
                if (currentVersion != null) {
                    long size= 0L;
                    // The stored name derives from the version, e.g. version "2.1.0" gives
                    // "2.1.0.zip".
                    string fileName = version + ".zip";
                    string binaryhash = null;
                    byte[] data;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Rewinding means the whole payload is copied whatever the caller has
                        // already read. This needs a seekable stream; setting Position on one that
                        // can't seek throws NotSupportedException.
                        input.Position = 0;
                        await input.CopyToAsync(ms);
                        ms.Position = 0;
                        // ToArray copies the full buffer regardless of Position, so data.Length
                        // always equals size.
                        data = ms.ToArray();
                        size = ms.Length;
                    }
                    // GetEntity reads through its own short-lived context, so the entity passed to
                    // Update is not tracked by any open context.
                    DatabaseVersionPackageInfo databaseVersionPackage = await GetEntity(provider, version);
                    // The hash covers exactly the bytes being stored and is kept as Base64 text.
                    binaryhash = Convert.ToBase64String(Encryption.Hash(data));
                    //update
                    if (databaseVersionPackage != null) 
                    {
                        databaseVersionPackage.File = data;
                        databaseVersionPackage.FileName = fileName;
                        databaseVersionPackage.Hash = binaryhash;
                        databaseVersionPackage.Size = size;
                        await Update(databaseVersionPackage);
                    }
                    //insert
                    else 
                    {
                        databaseVersionPackage = new DatabaseVersionPackageInfo()
                        {
                            File = data,
                            FileName = fileName,
                            Hash = binaryhash,
                            Size = size,
                            VersionId = currentVersion.Id
                        };
                        await Create(databaseVersionPackage);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Obtiene la versión de una base de datos.
        /// </summary>
        /// <param name="versionId">Identificador de la versión.</param>
        public async Task<DatabaseVersionPackageInfo> Get(int versionId)
        {
            DatabaseVersionPackageInfo result = null;
            try
            {
                using (MultiTenantContext context = CreateContext())
                {
                    // SingleOrDefault throws if more than one package has this VersionId. It
                    // returns null when there is none.
                    result = await context.DatabaseVersionPackage.SingleOrDefaultAsync(x => x.VersionId == versionId);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }
        /// <summary>
        /// Obtiene un flujo con el contenido del script asociado a una versión.
        /// </summary>
        /// <param name="provider">Proveedor de la base de datos</param>
        /// <param name="version">Versión de la base de datos.</param>
        public async Task<DbPackageStreamModel> Get(DatabaseProviderCode provider, string version)
        {
            DbPackageStreamModel result = null;
            try
            {
                using (MultiTenantContext context = CreateContext())
                {
                    // The inner join only yields versions that have a package. FirstOrDefault
                    // takes the first match even if several exist.
                    var databaseVersion = await context.DatabaseVersion.Join(context.DatabaseVersionPackage, v => v.Id, p => p.VersionId, (v, p) => new { v, p }).Where(x => x.v.Provider == provider && x.v.Version == version).Select(x => x.p).FirstOrDefaultAsync();

                    if (databaseVersion != null)
                    {
                        // The stream wraps the stored bytes starting at position 0, and the caller
                        // receives ownership of it.
                        result = new DbPackageStreamModel { FileName = databaseVersion.FileName, Size = databaseVersion.Size, Stream = new MemoryStream(databaseVersion.File) };
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }
        /// <summary>
        /// Elimina el registro sobre un script de una versión de base de datos.
        /// </summary>
        /// <param name="provider">Proveedor de la base de datos</param>
        /// <param name="version">Versión de la base de datos.</param>
        public async Task Remove(DatabaseProviderCode provider, string version)
        {
            try
            {
                DatabaseVersionPackageInfo databaseVersionPackage = await GetEntity(provider,version);
                // Removing a version that has no package is a no-op.
                if (databaseVersionPackage != null)
                {
                    await Delete(databaseVersionPackage);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #region metodos privados
        /// <summary>
        /// Obtiene la versión de una base de datos.
        /// </summary>
        /// <param name="provider">Proveedor de la base de datos</param>
        /// <param name="version">Número de versión.</param>
        private async Task<DatabaseVersionPackageInfo> GetEntity(DatabaseProviderCode provider, string version)
        {
            DatabaseVersionPackageInfo result = null;
            try
            {
                using (MultiTenantContext context = CreateContext())
                {
                    // Null here means the version exists without a package, or the version is
                    // absent. More than one match throws.
                    result = await context.DatabaseVersion.Join(context.DatabaseVersionPackage, v => v.Id, p => p.VersionId, (v, p) => new { v, p }).Where(x => x.v.Provider == provider && x.v.Version == version).Select(x => x.p).SingleOrDefaultAsync();

                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }
        #endregion
    }

}
