/*
 * Looks up the directory attribute configured for one field type in an LDAP configuration's field
 * list.
 */
using Renlaza.Common.Entities;
using System.Linq;

namespace Renlaza.Configuration.Identity.AuthProvider.Models
{
    public static class LdapConfigurationInfoExt
    {
        public static string GetFieldMapping(this LdapConfigurationInfo ldapConfigInfo, LdapFieldType type)
        {
            // A null configuration or a null field list yields null here. With duplicate entries
            // for the same type, the first one in list order wins.
            var field = ldapConfigInfo?.FieldsList?.FirstOrDefault(f => f.RenlazaFieldName == type);

            if (field == null) return string.Empty;

            return field.LdapFieldName;
        }
    }
}
