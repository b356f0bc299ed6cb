using System.Runtime.Serialization;

namespace Renlaza.Configuration.Identity.AuthProvider.Models
{
    [DataContract]
    public class LdapProviderModel2
    {
        [DataMember(Name = "connection")]
        public LdapConnectionModel Connection { get; set; }

        [DataMember(Name = "groupSettings")]
        public LdapGroupMappingModel GroupSettings { get; set; }

        [DataMember(Name = "userSettings")]
        public LdapUserMappingModel UserSettings { get; set; }
    }
}
