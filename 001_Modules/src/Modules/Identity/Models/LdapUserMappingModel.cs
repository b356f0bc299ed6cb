/*
 * Pairs a user search filter with the user attribute mappings. The constructor creates empty
 * mappings so they are never null by default.
 */
using System.Runtime.Serialization;

namespace Renlaza.Configuration.Identity.AuthProvider.Models
{
    [DataContract]
    public class LdapUserMappingModel
    {
        public LdapUserMappingModel()
        {
            Mappings = new UserMappings();
        }

        [DataMember(Name = "filter")]
        public string Filter { get; set; }

        [DataMember(Name = "mappings")]
        public UserMappings Mappings { get; set; }
    }
}
