/*
 * Maps between the UserInfo entity and the data-contract shape sent to clients, whose JSON member
 * names come from the DataMember attributes. The static Convert builds a model from an entity and
 * the instance Convert builds an entity back, and neither copies every field.
 */
using Renlaza.Common.Entities;
using System.Runtime.Serialization;

namespace Renlaza.Configuration.Identity.Users.Models
{
    [DataContract]
    public class UserModel
    {
        [DataMember(Name = "domain")]
        public string Domain { get; set; }
        [DataMember(Name = "email")]
        public string Email { get; set; }
        [DataMember(Name = "fullName")]
        public string FullName { get; set; }
        [DataMember(Name = "id")]
        public int Id { get; set; }
        [DataMember(Name = "isActive")]
        public bool IsActive { get; set; }
        [DataMember(Name = "isImported")]
        public bool IsImported { get; set; }
        [DataMember(Name = "phone")]
        public string Phone { get; set; }
        [DataMember(Name = "userName")]
        public string UserName { get; set; }

        public static UserModel Convert(UserInfo user)
        {
            return new UserModel()
            {
                Id = user.Id,
                Email = user.Email,
                IsActive = user.IsActive,
                Phone = user.Phone1,
                FullName = user.Name,
                UserName = user.UserName,
                IsImported = !string.IsNullOrEmpty(user.GuidLDAP)
            };
        }

        /// <summary>
        /// Id, Domain and IsImported are not copied, so the new UserInfo keeps its own defaults for
        /// those.
        /// </summary>
        public UserInfo Convert()
        {
            return new UserInfo()
            {
                IsActive = IsActive,
                UserName = UserName,
                Name = FullName,
                Email = Email,
                Phone1 = Phone
            };
        }
    }
}
