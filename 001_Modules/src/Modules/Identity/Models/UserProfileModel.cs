/*
 * Carries a user name and that user's role names. Unlike the other models here, the wire names are
 * PascalCase.
 */
using System.Runtime.Serialization;

namespace Renlaza.Configuration.Identity.Users.Models
{
    [DataContract]
    public class UserProfileModel
    {
        [DataMember(Name = "Roles")]
        public System.Collections.Generic.List<string> Roles { get; set; }

        [DataMember(Name = "UserName")]
        public string UserName { get; set; }
    }
}
