using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Linq;
using JWT;
using JWT.Serializers;
using Novell.Directory.Ldap;
using Renlaza.Common.Business;
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Common.Extensions;
using Renlaza.Common.Identity;
using Renlaza.Common.Identity.Data;
using Renlaza.Common.Infraestructure;
using Renlaza.Common.Security;
using IssuerConfiguration = Renlaza.Common.SSO.OpenIdClient.IssuerConfiguration;

namespace Renlaza.Common.Web.Controller
{
    /// <summary>
    /// Inicio y cierre de la sesión, y usuario de cada petición a partir de su token.
    /// </summary>
    public static class Authentication
    {
        /// <summary>
        /// Tokens de sesiones cerradas, con su vencimiento.
        /// </summary>
        private static readonly ConcurrentDictionary<string, DateTime> ClosedTokens = new ConcurrentDictionary<string, DateTime>();

        private static readonly DbContextFactory<IdentityContext> Factory = new DbContextFactory<IdentityContext>();

        /// <summary>
        /// Valida las credenciales con el proveedor (usuarios locales: el resumen guardado de la contraseña;
        /// proveedores LDAP: autenticación en su directorio, y el usuario se importa la primera vez) y deja al
        /// usuario como el de la ejecución en curso, si el servidor de licencias tiene una licencia vigente de la aplicación.
        /// </summary>
        /// <param name="user">Nombre de usuario</param>
        /// <param name="password">Contraseña</param>
        /// <param name="providerId">Proveedor de autenticación (0: el local)</param>
        /// <param name="persistent">Sesión de larga duración</param>
        /// <exception cref="AuthenticationException">Credenciales, usuario o proveedor no válidos</exception>
        /// <exception cref="LicenseException">Sin licencia vigente de la aplicación</exception>
        public static void StartSession(string user, string password, int providerId, bool persistent)
        {
            var providers = new AuthProviderModule(Factory);
            var provider = providerId == 0
                ? providers.Get(false).FirstOrDefault(x => x.AuthType == AuthenticationType.Local)
                : providers.Get(providerId);
            if (provider == null || !provider.Enabled || provider.AuthType == AuthenticationType.CUSTOM)
            {
                throw new AuthenticationException(AuthenticationCode.InvalidProvider);
            }

            if (string.IsNullOrWhiteSpace(user) || string.IsNullOrEmpty(password))
            {
                throw new AuthenticationException(AuthenticationCode.InvalidCredentials);
            }

            var users = new UserModule(Factory);
            UserInfo account;
            if (provider.AuthType == AuthenticationType.Local || provider.AuthType == AuthenticationType.Standard)
            {
                account = users.Get(user);
                if (account == null || !string.IsNullOrEmpty(account.GuidLDAP) || !UserModule.Verify(account, password))
                {
                    throw new AuthenticationException(AuthenticationCode.InvalidCredentials);
                }
            }
            else
            {
                account = DirectorySignIn(provider, user, password, users);
            }

            if (!account.IsActive)
            {
                throw new AuthenticationException(AuthenticationCode.InactiveUser);
            }

            CheckLicense();
            var timeout = ConfigurationManager.AppSettings["SessionTimeout"].Parse(60);
            RenlazaPrincipal.Current = CreatePrincipal(account, DateTime.UtcNow.AddMinutes(persistent ? 30 * 24 * 60 : timeout));
        }

        /// <summary>
        /// Cierra la sesión en curso: su token deja de identificar al usuario.
        /// </summary>
        /// <param name="redirect">Regresar a la página de inicio (sin efecto en los servicios REST)</param>
        public static void CloseSession(bool redirect)
        {
            var current = RenlazaPrincipal.Current;
            if (current?.Token != null)
            {
                ClosedTokens[current.Token] = current.Expiration;
            }

            foreach (var closed in ClosedTokens.Where(x => x.Value < DateTime.UtcNow).ToList())
            {
                ClosedTokens.TryRemove(closed.Key, out _);
            }

            RenlazaPrincipal.Current = null;
        }

        /// <summary>
        /// Deja como usuario de la petición en curso al del token (firmado con la llave del emisor, vigente, de
        /// una sesión abierta y de un usuario activo); sin token válido la petición queda sin usuario.
        /// </summary>
        /// <param name="token">Valor de la cabecera <see cref="SSO.IssuerConfiguration.Header"/></param>
        public static void StartRequest(string token)
        {
            RenlazaPrincipal.Current = null;
            token = token?.Trim();
            if (token != null && token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                token = token.Substring(7).Trim();
            }

            if (string.IsNullOrEmpty(token) || ClosedTokens.ContainsKey(token))
            {
                return;
            }

            try
            {
                var serializer = new JsonNetSerializer();
                var decoder = new JwtDecoder(serializer, new JwtValidator(serializer, new UtcDateTimeProvider()), new JwtBase64UrlEncoder());
                var payload = decoder.DecodeToObject(token, IssuerConfiguration.IssuerKey, true);
                var expiration = Convert.ToInt64(payload["exp"]).FromUnixOffset();
                var account = expiration > DateTime.UtcNow ? new UserModule(Factory).Get(payload["sub"] as string) : null;
                if (account != null && account.IsActive)
                {
                    var principal = CreatePrincipal(account, expiration);
                    principal.Token = token;
                    RenlazaPrincipal.Current = principal;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, PolicyType.WebService, true);
            }
        }

        /// <summary>
        /// Pide al servidor de licencias (parámetro LicenseServiceUrl) las licencias maestras; alguna de la aplicación
        /// (<see cref="ApplicationCode.AML"/>) debe estar vigente hoy.
        /// </summary>
        /// <exception cref="LicenseException">Sin licencia vigente, o el servidor la rechaza o no responde</exception>
        private static void CheckLicense()
        {
            ListDataInfo<LicenseInfo> licenses = null;
            try
            {
                var url = ((ConfigurationInstance)ApplicationContext.Instance).GlobalSettings.GetValue<string>("LicenseServiceUrl");
                licenses = new LicenseServiceClient(url).Invoke(x => x.MasterSearch(0, 0, new BasicSearchInfo { ColumnOrder = "id" })).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, PolicyType.WebService, true);
            }

            var now = DateTime.Now;
            if (licenses?.Data == null || !licenses.Data.Any(x => x.Product == ApplicationCode.AML && x.StartDate <= now && (x.EndDate == null || x.EndDate >= now)))
            {
                throw new LicenseException(LicenseCode.InvalidLicense);
            }
        }

        /// <summary>
        /// Autentica al usuario en el directorio del proveedor: lo busca con el usuario de la configuración y
        /// su filtro de usuarios, y se autentica con su DN y la contraseña. Lo importa si aún no existe.
        /// </summary>
        private static UserInfo DirectorySignIn(AuthProviderInfo provider, string user, string password, UserModule users)
        {
            var config = new LdapConfigurationModule(Factory).GetConfig(provider.Id).FirstOrDefault() ?? new LdapConfigurationInfo();
            var userName = config.Attribute(LdapFieldType.UserName, "uid");
            var name = config.Attribute(LdapFieldType.Name, "cn");
            var email = config.Attribute(LdapFieldType.Email, "mail");
            var ldapId = config.Attribute(LdapFieldType.LdapId, "entryUUID");
            LdapEntry entry;
            try
            {
                using (var directory = LdapDirectory.Open(provider.Server, config.Options?.LdapUser, config.Options?.LdapPassword))
                {
                    entry = directory.Find(config.Options?.LdapFilterUser, userName, new[] { userName, name, email, ldapId }, user.Trim())
                        ?? throw new AuthenticationException(AuthenticationCode.InvalidCredentials);
                    directory.Bind(entry.DN, password);
                }
            }
            catch (LdapException ex) when (ex.ResultCode == LdapException.INVALID_CREDENTIALS)
            {
                throw new AuthenticationException(AuthenticationCode.InvalidCredentials, ex);
            }

            Func<string, string> value = attribute => entry.getAttribute(attribute)?.StringValue;
            var guid = value(ldapId) ?? entry.DN;
            var account = users.Get(value(userName) ?? user.Trim());
            if (account == null)
            {
                account = users.Create(new UserInfo { UserName = value(userName) ?? user.Trim(), Name = value(name), Email = value(email), IsActive = true, GuidLDAP = guid, ProviderId = provider.Id }, null);
            }
            else if (account.ProviderId != provider.Id || account.GuidLDAP != guid)
            {
                // El nombre de usuario pertenece a otra cuenta (local o de otro directorio).
                throw new AuthenticationException(AuthenticationCode.InvalidCredentials);
            }

            return account;
        }

        private static RenlazaPrincipal CreatePrincipal(UserInfo account, DateTime expiration)
        {
            var roles = new RoleModule(Factory).GetByUser(account.Id, null, new PaginationInfo { ColumnOrder = "Name" }).Data;
            var permissions = new PermissionModule(Factory).GetByUser(account.Id);
            return new RenlazaPrincipal(new RenlazaIdentity(account.UserName, account.Name), roles, permissions, expiration);
        }
    }
}
