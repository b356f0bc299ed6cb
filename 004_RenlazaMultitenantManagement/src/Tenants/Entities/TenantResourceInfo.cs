using System;
using Renlaza.Common.Entities;

namespace Renlaza.MultiTenant.Tenants
{
    /// <summary>
    /// Aplicación web instalada (o por instalar) de un cliente en un rol de servidor
    /// </summary>
    public class TenantApplicationInfo
    {
        public int Id { get; set; }

        public int TenantId { get; set; }

        public int ServerRoleId { get; set; }

        /// <summary>
        /// Dirección del agente del servidor
        /// </summary>
        public string UrlAgent { get; set; }

        public ApplicationCode Application { get; set; }

        /// <summary>
        /// Nombre de la aplicación web (catálogo de sitios de la aplicación)
        /// </summary>
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Path { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Sitio web de IIS
        /// </summary>
        public string SiteName { get; set; }

        /// <summary>
        /// Grupo de aplicaciones de IIS
        /// </summary>
        public string PoolName { get; set; }

        public DeployResourceStatus DeployStatus { get; set; }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Servicio Windows de un cliente en un rol de servidor
    /// </summary>
    public class TenantWindowsServiceInfo
    {
        public int Id { get; set; }

        public int TenantId { get; set; }

        public int ServerRoleId { get; set; }

        /// <summary>
        /// Identificador del servicio en el catálogo de la aplicación
        /// </summary>
        public int ServiceId { get; set; }

        public string UrlAgent { get; set; }

        public ApplicationCode Application { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string FileName { get; set; }

        public string Parameters { get; set; }

        public string Path { get; set; }

        public string Version { get; set; }

        public DeployResourceStatus DeployStatus { get; set; }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Despliegue de un cliente (uno por cliente)
    /// </summary>
    public class TenantDeployInfo
    {
        public int TenantId { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime? BeginDate { get; set; }

        public DateTime? EndDate { get; set; }

        public TenantDeployStatus Status { get; set; }
    }

    /// <summary>
    /// Acción de un despliegue sobre un recurso del cliente (base de datos, aplicación web, servicio Windows)
    /// </summary>
    public class TenantDeployActionInfo
    {
        public int Id { get; set; }

        public int TenantId { get; set; }

        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Identificador del recurso (aplicación o servicio del cliente)
        /// </summary>
        public int ResourceId { get; set; }

        public DeployResourceType Type { get; set; }

        public DeployResourceStatus DeployStatus { get; set; }

        public int? ServerRoleId { get; set; }

        public DateTime? LastUpdate { get; set; }

        public string Error { get; set; }
    }
}
