/*
 * Holds the request for application servers: an application code, a license version code and a
 * version string. The data contract gives them camel-case wire names.
 */
using Renlaza.Common.Entities;
using System.Runtime.Serialization;

namespace Renlaza.Configuration.Entities
{
    [DataContract]
    public class GetAppServersRequest
    {
        [DataMember(Name = "application")]
        public ApplicationCode Application { get; set; }

        [DataMember(Name = "productVersion")]
        public LicenseVersionCode ProductVersion { get; set; }

        [DataMember(Name = "version")]
        public string Version { get; set; }
    }
}
