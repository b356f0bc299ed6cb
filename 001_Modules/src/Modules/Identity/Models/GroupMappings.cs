/*
 * Holds which directory attributes supply a group's GUID and name, and converts between that flat
 * form and the list of field entries stored in an LDAP configuration.
 */
using Renlaza.Common.Entities;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Renlaza.Configuration.Identity.AuthProvider.Models
{
    [DataContract]
    public class GroupMappings
    {
        [DataMember(Name = "groupGUID")]
        public string GroupGUID { get; set; }

        [DataMember(Name = "groupName")]
        public string GroupName { get; set; }

        /// <summary>
        /// Reads each mapping through GetFieldMapping, so a field type absent from the
        /// configuration comes back as an empty string, not null. The configuration's own field
        /// list is never read directly here.
        /// </summary>
        public static GroupMappings Convert(LdapConfigurationInfo config)
        {
            return new GroupMappings()
            {
                GroupGUID = config.GetFieldMapping(LdapFieldType.GroupGUID),
                GroupName = config.GetFieldMapping(LdapFieldType.GroupName)
            };
        }

        /// <summary>
        /// Reverses the static Convert. It always returns exactly two entries, GroupGUID then
        /// GroupName, even when a property is null or empty.
        /// </summary>
        public List<LdapFieldInfo> Convert()
        {
            return new List<LdapFieldInfo>
            {
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.GroupGUID,
                    LdapFieldName = GroupGUID
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.GroupName,
                    LdapFieldName = GroupName
                }
            };
        }
    }
}
