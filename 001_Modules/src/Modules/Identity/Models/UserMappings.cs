/*
 * Holds which directory attribute supplies each user property, and converts between this flat form
 * and the field list in an LDAP configuration. The mapping is not symmetric. Reading takes 18
 * field types, one per property. Writing emits 21 entries, because some properties feed several
 * field types. After a save, Area mirrors Department, and IpPhone and Phone mirror OfficePhone.
 * Their previous stored values are never read back, so they are lost.
 */
using Renlaza.Common.Entities;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Renlaza.Configuration.Identity.AuthProvider.Models
{
    [DataContract]
    public class UserMappings
    {
        [DataMember(Name = "address")]
        public string Address { get; set; }

        [DataMember(Name = "city")]
        public string City { get; set; }

        [DataMember(Name = "company")]
        public string Company { get; set; }

        /// <summary>
        /// Read from and written to the Country field type.
        /// </summary>
        [DataMember(Name = "countryCode")]
        public string CountryCode { get; set; }

        /// <summary>
        /// Read from Department only, but written to both Area and Department.
        /// </summary>
        [DataMember(Name = "department")]
        public string Department { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        /// <summary>
        /// Maps to the FaxPhone field type.
        /// </summary>
        [DataMember(Name = "faxNumber")]
        public string FaxNumber { get; set; }

        /// <summary>
        /// Maps to the Id field type.
        /// </summary>
        [DataMember(Name = "identification")]
        public string Identification { get; set; }

        /// <summary>
        /// Maps to the Supervisor field type.
        /// </summary>
        [DataMember(Name = "immediateBoss")]
        public string immediateBoss { get; set; }

        [DataMember(Name = "ldapId")]
        public string LDAPId { get; set; }

        [DataMember(Name = "mobileNumber")]
        public string MobileNumber { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Maps to the Office field type.
        /// </summary>
        [DataMember(Name = "officeLocation")]
        public string OfficeLocation { get; set; }

        /// <summary>
        /// Read from OfficePhone only, but written to three field types. For example, a value v
        /// produces IpPhone, OfficePhone and Phone entries all equal to v.
        /// </summary>
        [DataMember(Name = "officePhoneNumber")]
        public string OfficePhoneNumber { get; set; }

        /// <summary>
        /// Maps to the OtherPhone field type.
        /// </summary>
        [DataMember(Name = "officePhoneNumber2")]
        public string OfficePhoneNumber2 { get; set; }

        /// <summary>
        /// Maps to the HomePhone field type.
        /// </summary>
        [DataMember(Name = "phoneNumber")]
        public string PhoneNumber { get; set; }

        [DataMember(Name = "role")]
        public string Role { get; set; }

        [DataMember(Name = "userName")]
        public string UserName { get; set; }

        /// <summary>
        /// Each property is looked up through GetFieldMapping, so a missing field type gives an
        /// empty string. config itself may be null and every property then comes back empty.
        /// </summary>
        public static UserMappings Convert(LdapConfigurationInfo config)
        {
            return new UserMappings()
            {
                Address = config.GetFieldMapping(LdapFieldType.Address),
                City = config.GetFieldMapping(LdapFieldType.City),
                Company = config.GetFieldMapping(LdapFieldType.Company),
                CountryCode = config.GetFieldMapping(LdapFieldType.Country),
                Department = config.GetFieldMapping(LdapFieldType.Department),
                Email = config.GetFieldMapping(LdapFieldType.Email),
                FaxNumber = config.GetFieldMapping(LdapFieldType.FaxPhone),
                Identification = config.GetFieldMapping(LdapFieldType.Id),
                immediateBoss = config.GetFieldMapping(LdapFieldType.Supervisor),
                LDAPId = config.GetFieldMapping(LdapFieldType.LdapId),
                MobileNumber = config.GetFieldMapping(LdapFieldType.MobilePhone),
                Name = config.GetFieldMapping(LdapFieldType.Name),
                OfficeLocation = config.GetFieldMapping(LdapFieldType.Office),
                OfficePhoneNumber = config.GetFieldMapping(LdapFieldType.OfficePhone),
                OfficePhoneNumber2 = config.GetFieldMapping(LdapFieldType.OtherPhone),
                PhoneNumber = config.GetFieldMapping(LdapFieldType.HomePhone),
                Role = config.GetFieldMapping(LdapFieldType.Role),
                UserName = config.GetFieldMapping(LdapFieldType.UserName),
            };
        }

        /// <summary>
        /// Returns all 21 entries in a fixed order, including those whose attribute is null or
        /// empty. Nothing is filtered. Callers append this list to the configuration's field list.
        /// </summary>
        public List<LdapFieldInfo> Convert()
        {
            return new List<LdapFieldInfo>
            {
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.Address,
                    LdapFieldName = Address
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.Office,
                    LdapFieldName = OfficeLocation
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.City,
                    LdapFieldName = City
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.Company,
                    LdapFieldName = Company
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.Country,
                    LdapFieldName = CountryCode
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.Area,
                    LdapFieldName = Department
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.Department,
                    LdapFieldName = Department
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.FaxPhone,
                    LdapFieldName = FaxNumber
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.IpPhone,
                    LdapFieldName = OfficePhoneNumber
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.LdapId,
                    LdapFieldName = LDAPId
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.Email,
                    LdapFieldName = Email
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.Supervisor,
                    LdapFieldName = immediateBoss
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.MobilePhone,
                    LdapFieldName = MobileNumber
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.Name,
                    LdapFieldName = Name
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.HomePhone,
                    LdapFieldName = PhoneNumber
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.OtherPhone,
                    LdapFieldName = OfficePhoneNumber2
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.OfficePhone,
                    LdapFieldName = OfficePhoneNumber
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.Phone,
                    LdapFieldName = OfficePhoneNumber
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.Role,
                    LdapFieldName = Role
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.Id,
                    LdapFieldName = Identification
                },
                new LdapFieldInfo
                {
                    RenlazaFieldName = LdapFieldType.UserName,
                    LdapFieldName = UserName
                }
            };
        }
    }
}
