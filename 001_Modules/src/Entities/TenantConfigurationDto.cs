/*
 * Bundles a tenant's configuration into one serializable object. It holds the applications query
 * response, the database version list response and a plain list of service version strings, each
 * under a camel-case wire name.
 */
using Renlaza.MultiTenant.Databases.Queries;
using Renlaza.Multitenant.Server.Queries;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Renlaza.Configuration.Entities
{
    [DataContract]
    public class TenantConfigurationDto
    {
        [DataMember(Name = "applications")]
        public GetApplicationsQuery.Response Applications { get; set; }

        [DataMember(Name = "databaseVersions")]
        public DatabaseVersionListQuery.Response DatabaseVersions { get; set; }

        [DataMember(Name = "serviceVersions")]
        public List<string> ServiceVersions { get; set; }
    }
}
