/*
 * Holds the tenant view models. The list, detail and autocomplete models are progressively smaller
 * projections of a tenant. The website model combines a tenant application with its server and
 * catalog names. The configuration model gathers applications, services, database versions and
 * status for a deployment. Only TenantModel and TenantListModel carry DataContract names, so only
 * they have fixed camel-case member names when serialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Renlaza.Common.Entities;

namespace Renlaza.MultiTenant.Tenants.Models
{
    /// <summary>
    /// Datos de un cliente
    /// </summary>
    [DataContract]
    public class TenantModel
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "alias")]
        public string Alias { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "contactName")]
        public string ContactName { get; set; }

        [DataMember(Name = "contactPhone")]
        public string ContactPhone { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "status")]
        public TenantStatusCode Status { get; set; }

        [DataMember(Name = "server")]
        public string Server { get; set; }

        [DataMember(Name = "schema")]
        public string Schema { get; set; }

        /// <summary>
        /// The model carries the database user name but has no password member, so a tenant read
        /// through it never exposes the password.
        /// </summary>
        [DataMember(Name = "userName")]
        public string UserName { get; set; }

        [DataMember(Name = "provider")]
        public string Provider { get; set; }

        /// <summary>
        /// CurrentVersion is the database version already installed and TargetVersion the one to
        /// reach. Both are plain strings, with no parsing or comparison here.
        /// </summary>
        [DataMember(Name = "currentVersion")]
        public string CurrentVersion { get; set; }

        [DataMember(Name = "targetVersion")]
        public string TargetVersion { get; set; }

        /// <summary>
        /// IgnoreDataMember keeps the extended configuration out of serialized output, even though
        /// it is populated on the object.
        /// </summary>
        [IgnoreDataMember]
        public string ExtendedConfiguration { get; set; }
    }

    /// <summary>
    /// Cliente en una lista de búsqueda
    /// </summary>
    [DataContract]
    public class TenantListModel
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "alias")]
        public string Alias { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "contactName")]
        public string ContactName { get; set; }

        [DataMember(Name = "contactPhone")]
        public string ContactPhone { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "status")]
        public TenantStatusCode Status { get; set; }
    }

    /// <summary>
    /// Cliente para autocompletar
    /// </summary>
    public class TenantAutoCompleteModel
    {
        public int Id { get; set; }

        public string Alias { get; set; }
    }

    /// <summary>
    /// Aplicación web de un cliente con su servidor y los nombres del catálogo
    /// </summary>
    public class TenantWebSiteModel
    {
        public int Id { get; set; }

        public ApplicationCode Application { get; set; }

        /// <summary>
        /// Nombre de la aplicación en el catálogo
        /// </summary>
        public string ApplicationName { get; set; }

        public string ApplicationVersion { get; set; }

        public DeployResourceStatus DeployStatus { get; set; }

        public string ErrorMessage { get; set; }

        public string PoolName { get; set; }

        public string SiteName { get; set; }

        /// <summary>
        /// ServerId identifies the machine and ServerRoleId the role on it where the site is
        /// installed. Both are kept because one server can hold several roles.
        /// </summary>
        public int ServerId { get; set; }

        public string ServerName { get; set; }

        public int ServerRoleId { get; set; }

        /// <summary>
        /// Nombre de la aplicación web
        /// </summary>
        public string WebSiteName { get; set; }

        public string WebSiteDisplayName { get; set; }
    }

    /// <summary>
    /// Versiones de la base de datos de un cliente
    /// </summary>
    public class TenantDatabaseModel
    {
        public string CurrentVersion { get; set; }

        public string TargetVersion { get; set; }
    }

    /// <summary>
    /// Configuración completa de un cliente para su despliegue
    /// </summary>
    public class TenantConfigurationModel
    {
        public int Id { get; set; }

        public string Alias { get; set; }

        /// <summary>
        /// The configuration reuses the tenant entity types TenantApplicationInfo and
        /// TenantWindowsServiceInfo directly rather than separate models.
        /// </summary>
        public List<TenantApplicationInfo> Applications { get; set; }

        public TenantDatabaseModel Database { get; set; }

        public List<TenantWindowsServiceInfo> Services { get; set; }

        public TenantStatusCode Status { get; set; }
    }
}
