/*
 * Carries the LDAP connection settings: the protocol auth type, server, user and password. When
 * LdapProviderModel fills this, the password is always null, and an empty password coming back
 * keeps the stored one.
 */
using System.DirectoryServices.Protocols;
using System.Runtime.Serialization;

namespace Renlaza.Configuration.Identity.AuthProvider.Models
{
    [DataContract]
    public class LdapConnectionModel
    {
        [DataMember(Name = "authType")]
        public AuthType AuthType { get; set; }

        [DataMember(Name = "password")]
        public string Password { get; set; }

        [DataMember(Name = "server")]
        public string Server { get; set; }

        [DataMember(Name = "user")]
        public string User { get; set; }
    }
}
