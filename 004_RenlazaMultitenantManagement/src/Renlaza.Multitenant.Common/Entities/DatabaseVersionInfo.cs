/*
 * Holds a database version's identity, provider, release date and optional dependency id. The
 * package is kept as a raw serialized string and turned into a DbPackageModel only on demand.
 */
#region Usings

using System;
using Renlaza.ADBT.DbPackages.Models;
using Renlaza.ADBT.Infrastructure.DbPackages.Services;
using Renlaza.Common.Data;
#endregion

namespace Renlaza.MultiTenant.Databases
{
    public class DatabaseVersionInfo
    {
        #region Public Members

        public int? Dependecy { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// Deserializes Data on every read and caches nothing. Returns null when Data is null or
        /// empty.
        /// </summary>
        public DbPackageModel Model
        {
            get
            {
                DbPackageModel dbPackage = null;

                if (!string.IsNullOrEmpty(Data))
                {
                    dbPackage = DbPackageJsonSerializer.Deserialize(Data);
                }

                return dbPackage;
            }
        }

        public DatabaseProviderCode Provider { get; set; }

        public DateTime ReleaseDate { get; set; }

        public string Version { get; set; }
        #endregion

        #region Internal Properties

        internal string Data { get; set; }

        #endregion
    }
}
