/*
 * Registers the identity services in a Unity container: one shared factory for the identity data
 * contexts, and one module class for each interface covering users, roles, permissions,
 * authentication providers, LDAP configurations, schedules, settings and user import.
 */
using System.Data.Entity.Infrastructure;
using Renlaza.Common.Identity.Data;
using Renlaza.Common.Infraestructure;
using Renlaza.Common.Interfaces;
using Unity;
using Unity.Extension;
using Unity.Lifetime;

namespace Renlaza.Common.Identity
{
    /// <summary>
    /// Extensor del contenedor Unity que registra los módulos de identidad: usuarios, roles, permisos,
    /// proveedores de autenticación, configuraciones LDAP, programaciones, parámetros e importador de usuarios.
    /// </summary>
    public class IdentityExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
            // The context factory uses a container-controlled lifetime, so every module resolved
            // from this container gets the same factory instance. The modules use a per-resolve
            // lifetime, so each Resolve call builds new module instances.
            Container
                .RegisterType<IDbContextFactory<IdentityContext>, DbContextFactory<IdentityContext>>(new ContainerControlledLifetimeManager())
                .RegisterType<IUser, UserModule>(new PerResolveLifetimeManager())
                .RegisterType<IRole, RoleModule>(new PerResolveLifetimeManager())
                .RegisterType<IPermission, PermissionModule>(new PerResolveLifetimeManager())
                .RegisterType<IAuthProvider, AuthProviderModule>(new PerResolveLifetimeManager())
                .RegisterType<ILdapConfiguration, LdapConfigurationModule>(new PerResolveLifetimeManager())
                .RegisterType<ISchedule, ScheduleModule>(new PerResolveLifetimeManager())
                .RegisterType<ISetting, SettingModule>(new PerResolveLifetimeManager())
                .RegisterType<IUserImporter, UserImporter>(new PerResolveLifetimeManager());
        }
    }
}
