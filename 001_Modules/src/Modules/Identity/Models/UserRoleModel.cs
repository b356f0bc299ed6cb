/*
 * Describes a role as shown for selection, with a checked flag alongside the role's own id, name,
 * description and active state.
 */
using Renlaza.Common.Entities;
using System.Runtime.Serialization;

namespace Renlaza.Configuration.Identity.Users.Models
{
    [DataContract]
    public class UserRoleModel
    {
        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "isActive")]
        public bool IsActive { get; set; }

        [DataMember(Name = "isChecked")]
        public bool IsChecked { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Copies id, description, active state and name from the role record, which must not be
        /// null. IsChecked is not copied and stays false.
        /// </summary>
        public static UserRoleModel Convert(RoleInfo item)
        {
            return new UserRoleModel
            {
                Id = item.Id,
                Description = item.Description,
                IsActive = item.IsActive,
                Name = item.Name
            };
        }
    }
}
