using System;
using System.Collections.Generic;
using System.Linq;
using Renlaza.Common.Util;

namespace Renlaza.Common.Entities
{
    /// <summary>
    /// Campos de un usuario o de un grupo que se leen del directorio.
    /// </summary>
    public enum LdapFieldType
    {
        UserName = 0,
        Name = 1,
        Email = 2,
        LdapId = 3,
        Id = 4,
        Address = 5,
        City = 6,
        Company = 7,
        Country = 8,
        Area = 9,
        Department = 10,
        Office = 11,
        Phone = 12,
        HomePhone = 13,
        MobilePhone = 14,
        OfficePhone = 15,
        OtherPhone = 16,
        IpPhone = 17,
        FaxPhone = 18,
        Supervisor = 19,
        Role = 20,
        GroupGUID = 21,
        GroupName = 22
    }

    /// <summary>
    /// Atributo del directorio que corresponde a un campo.
    /// </summary>
    public class LdapFieldInfo
    {
        public LdapFieldType RenlazaFieldName { get; set; }

        public string LdapFieldName { get; set; }
    }

    /// <summary>
    /// Opciones de conexión y búsqueda en el directorio.
    /// </summary>
    public class LdapMappingOptionsInfo
    {
        /// <summary>
        /// Usuario (DN) con que se consulta el directorio.
        /// </summary>
        public string LdapUser { get; set; }

        /// <summary>
        /// Contraseña de <see cref="LdapUser"/> (se guarda cifrada).
        /// </summary>
        public string LdapPassword { get; set; }

        /// <summary>
        /// Filtro LDAP de los usuarios.
        /// </summary>
        public string LdapFilterUser { get; set; }

        /// <summary>
        /// Filtro LDAP de los grupos.
        /// </summary>
        public string LdapFilterGroup { get; set; }

        public int PageSize { get; set; }

        public bool AddGroupHierarchy { get; set; }
    }

    /// <summary>
    /// Configuración LDAP de un proveedor de autenticación (tabla LDAP_CONFIGURATION).
    /// </summary>
    public class LdapConfigurationInfo
    {
        public int Id { get; set; }

        /// <summary>
        /// Proveedor de autenticación.
        /// </summary>
        public int LdapId { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Programación de la sincronización de usuarios.
        /// </summary>
        public int? ScheduleId { get; set; }

        public LdapMappingOptionsInfo Options { get; set; } = new LdapMappingOptionsInfo();

        public List<LdapFieldInfo> FieldsList { get; set; } = new List<LdapFieldInfo>();

        private LdapMappingOptionsInfo Stored => Options ?? (Options = new LdapMappingOptionsInfo());

        internal string StoredUser { get => Stored.LdapUser; set => Stored.LdapUser = value; }

        internal string StoredPassword { get => Encryption.Encrypt(Stored.LdapPassword); set => Stored.LdapPassword = Encryption.Decrypt(value); }

        internal string StoredFilterUser { get => Stored.LdapFilterUser; set => Stored.LdapFilterUser = value; }

        internal string StoredFilterGroup { get => Stored.LdapFilterGroup; set => Stored.LdapFilterGroup = value; }

        internal int StoredPageSize { get => Stored.PageSize; set => Stored.PageSize = value; }

        internal bool StoredGroupHierarchy { get => Stored.AddGroupHierarchy; set => Stored.AddGroupHierarchy = value; }

        /// <summary>
        /// Correspondencia de campos tal como se guarda: una línea "Campo=atributo" por campo con atributo.
        /// </summary>
        internal string StoredFields
        {
            get
            {
                return string.Join("\n", (FieldsList ?? new List<LdapFieldInfo>())
                    .Where(x => !string.IsNullOrEmpty(x.LdapFieldName))
                    .Select(x => x.RenlazaFieldName + "=" + x.LdapFieldName));
            }
            set
            {
                FieldsList = (value ?? string.Empty).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Split(new[] { '=' }, 2))
                    .Select(x => new LdapFieldInfo { RenlazaFieldName = (LdapFieldType)Enum.Parse(typeof(LdapFieldType), x[0]), LdapFieldName = x[1] })
                    .ToList();
            }
        }

        /// <summary>
        /// Atributo del directorio de un campo; el indicado si no tiene.
        /// </summary>
        internal string Attribute(LdapFieldType field, string defaultValue)
        {
            var name = FieldsList?.FirstOrDefault(x => x.RenlazaFieldName == field)?.LdapFieldName;
            return string.IsNullOrEmpty(name) ? defaultValue : name;
        }
    }
}
