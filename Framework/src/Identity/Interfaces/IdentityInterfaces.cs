using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Renlaza.Common.Entities;
using Renlaza.Common.Util.Expressions;

namespace Renlaza.Common.Interfaces
{
    /// <summary>
    /// Módulo de usuarios.
    /// </summary>
    public interface IUser
    {
        /// <summary>
        /// Crea el usuario; la contraseña es obligatoria para los usuarios locales y se guarda su resumen.
        /// </summary>
        UserInfo Create(UserInfo user, string password);

        /// <summary>
        /// Obtiene un usuario; nulo si no existe.
        /// </summary>
        UserInfo Get(int id);

        /// <summary>
        /// Actualiza los datos del usuario y, si se indica, su contraseña.
        /// </summary>
        UserInfo Update(UserInfo user, string password);

        /// <summary>
        /// Busca usuarios.
        /// </summary>
        ListDataInfo<UserInfo> Search(SearchExpression<UserInfo> search);
    }

    /// <summary>
    /// Módulo de roles.
    /// </summary>
    public interface IRole
    {
        /// <summary>
        /// Busca roles.
        /// </summary>
        ListDataInfo<RoleInfo> Search(SearchExpression<RoleInfo> search);

        /// <summary>
        /// Roles de un usuario, con un filtro opcional.
        /// </summary>
        ListDataInfo<RoleInfo> GetByUser(int userId, Expression<Func<RoleInfo, bool>> expression, PaginationInfo pagination);
    }

    /// <summary>
    /// Módulo de permisos: acceso de los usuarios a los roles.
    /// </summary>
    public interface IPermission
    {
        /// <summary>
        /// Da al usuario el rol (sin efecto si ya lo tiene).
        /// </summary>
        void AddAccess(RoleAccessInfo access);

        /// <summary>
        /// Quita al usuario el rol (sin efecto si no lo tiene).
        /// </summary>
        void RemoveAccess(RoleAccessInfo access);
    }

    /// <summary>
    /// Módulo de proveedores de autenticación.
    /// </summary>
    public interface IAuthProvider
    {
        AuthProviderInfo Create(AuthProviderInfo provider);

        /// <summary>
        /// Actualiza el proveedor (lo crea si no tiene identificador).
        /// </summary>
        AuthProviderInfo Update(AuthProviderInfo provider);

        /// <summary>
        /// Obtiene un proveedor; nulo si no existe.
        /// </summary>
        AuthProviderInfo Get(int id);

        /// <summary>
        /// Obtiene los proveedores, solo los habilitados salvo que se pidan todos.
        /// </summary>
        List<AuthProviderInfo> Get(bool includeDisabled);

        ListDataInfo<AuthProviderInfo> Search(SearchExpression<AuthProviderInfo> search);
    }

    /// <summary>
    /// Módulo de configuraciones LDAP de los proveedores.
    /// </summary>
    public interface ILdapConfiguration
    {
        LdapConfigurationInfo Create(LdapConfigurationInfo config);

        LdapConfigurationInfo Update(LdapConfigurationInfo config);

        /// <summary>
        /// Configuraciones de un proveedor.
        /// </summary>
        List<LdapConfigurationInfo> GetConfig(int providerId);
    }

    /// <summary>
    /// Módulo de programaciones de tareas.
    /// </summary>
    public interface ISchedule
    {
        ScheduleInfo Create(ScheduleInfo schedule);

        /// <summary>
        /// Obtiene una programación; nula si no existe.
        /// </summary>
        ScheduleInfo Get(int id);

        ScheduleInfo Update(ScheduleInfo schedule);

        void Delete(int id);
    }

    /// <summary>
    /// Módulo de parámetros de las aplicaciones (tabla SETTING).
    /// </summary>
    public interface ISetting
    {
        /// <summary>
        /// Valor de un parámetro convertido al tipo indicado; el valor por defecto si no existe.
        /// </summary>
        T GetValue<T>(string name, ApplicationCode application = ApplicationCode.AML);

        /// <summary>
        /// Guarda el valor de un parámetro.
        /// </summary>
        void SetValue<T>(string name, ApplicationCode application, T value);
    }

    /// <summary>
    /// Importación de usuarios desde un directorio LDAP.
    /// </summary>
    public interface IUserImporter
    {
        /// <summary>
        /// Prueba la configuración: se conecta al servidor del proveedor con el usuario y la contraseña de la
        /// configuración y ejecuta su filtro de usuarios.
        /// </summary>
        /// <returns>true si la conexión y la búsqueda funcionan</returns>
        bool TestConfig(AuthProviderInfo provider, LdapConfigurationInfo config);
    }
}
