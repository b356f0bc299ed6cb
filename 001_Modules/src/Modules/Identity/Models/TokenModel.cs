/*
 * Holds the claims read from or written to an authentication token. The wire names exp and sub
 * match the registered JWT claims for expiry and subject.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Renlaza.Configuration.Identity.Authentication.Models
{
    [DataContract]
    public class TokenModel
    {
        [DataMember(Name = "exp")]
        public long ExpirationDate { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "permissions")]
        public List<string> Permissions { get; set; }

        [DataMember(Name = "sub")]
        public string Subject { get; set; }
    }
}
