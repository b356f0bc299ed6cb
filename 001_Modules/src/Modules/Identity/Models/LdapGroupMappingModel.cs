/*
 * Pairs a group search filter with the group attribute mappings. The constructor creates empty
 * mappings so they are never null by default.
 */
using System.Runtime.Serialization;

namespace Renlaza.Configuration.Identity.AuthProvider.Models
{
    [DataContract]
    public class LdapGroupMappingModel
    {
        public LdapGroupMappingModel()
        {
            Mappings = new GroupMappings();
        }

        [DataMember(Name = "filter")]
        public string Filter { get; set; }

        [DataMember(Name = "mappings")]
        public GroupMappings Mappings { get; set; }
    }
}
