/*
 * Describes one database version for data contract serialization: identity, provider, release
 * date, the file name and size, an optional dependency, and initial and incremental script sets.
 * Each property is written under the camelCase name in its DataMember attribute, so renaming a C#
 * property does not change the serialized form.
 */
#region Usings

using System.Runtime.Serialization;
using Renlaza.ADBT.DbPackages.Models;
using Renlaza.Common.Data;
#endregion

namespace Renlaza.MultiTenant.Databases.Models
{
    [DataContract]
    public class DatabaseVersionDetailModel
    {
        #region Public Members

        [DataMember(Name = "dependency")]
        public string Dependency { get; set; }

        [DataMember(Name = "dependencyId")]
        public int? DependencyId { get; set; }

        [DataMember(Name = "fileName")]
        public string FileName { get; set; }

        [DataMember(Name = "fileSize")]
        public long FileSize { get; set; }

        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "incremental")]
        public DatabaseVersionScripts Incremental { get; set; }

        [DataMember(Name = "initial")]
        public DatabaseVersionScripts Initial { get; set; }

        [DataMember(Name = "provider")]
        public DatabaseProviderCode Provider { get; set; }

        /// <summary>
        /// The release date is held as a number, not a DateTime.
        /// </summary>
        [DataMember(Name = "releaseDate")]
        public long ReleaseDate { get; set; }

        [DataMember(Name = "version")]
        public string Version { get; set; }
        #endregion
    }
}
