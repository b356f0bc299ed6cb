using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Renlaza.ADBT.Infrastructure.DbPackages.Services;
using Renlaza.Common.Data;

namespace Renlaza.ADBT.DbPackages.Models
{
    /// <summary>
    /// Paquete de una versión de base de datos: su manifiesto (manifest.json dentro del archivo zip).
    /// </summary>
    [DataContract]
    public class DbPackageModel
    {
        /// <summary>
        /// Nombre del proveedor de base de datos (p. ej. "PostgreSQL").
        /// </summary>
        [DataMember(Name = "provider")]
        public string Provider { get; set; }

        /// <summary>
        /// Versión que instala el paquete.
        /// </summary>
        [DataMember(Name = "version")]
        public string Version { get; set; }

        /// <summary>
        /// Fecha de liberación.
        /// </summary>
        [DataMember(Name = "releaseDate")]
        public DateTime ReleaseDate { get; set; }

        /// <summary>
        /// Versión de la que depende el paquete incremental (vacía para la primera versión).
        /// </summary>
        [DataMember(Name = "dependency")]
        public string Dependency { get; set; }

        /// <summary>
        /// Scripts que crean la base de datos en esta versión.
        /// </summary>
        [DataMember(Name = "initial")]
        public DatabaseVersionScripts Initial { get; set; }

        /// <summary>
        /// Scripts que llevan la base de datos de la versión de la que depende a esta versión.
        /// </summary>
        [DataMember(Name = "incremental")]
        public DatabaseVersionScripts Incremental { get; set; }

        /// <summary>
        /// Tipo de proveedor de base de datos.
        /// </summary>
        [IgnoreDataMember]
        public DatabaseProviderType ProviderType
        {
            get { return DatabaseProviderType.Get(Provider); }
        }

        /// <summary>
        /// Manifiesto en JSON.
        /// </summary>
        public override string ToString()
        {
            return DbPackageJsonSerializer.Serialize(this);
        }
    }

    /// <summary>
    /// Scripts de un paquete, en orden de ejecución (rutas dentro del archivo zip).
    /// </summary>
    [DataContract]
    public class DatabaseVersionScripts
    {
        [DataMember(Name = "scripts")]
        public List<string> Scripts { get; set; } = new List<string>();
    }

    /// <summary>
    /// Archivo de un paquete guardado.
    /// </summary>
    public class DbPackageStreamModel
    {
        public string FileName { get; set; }

        public long Size { get; set; }

        public Stream Stream { get; set; }
    }
}
