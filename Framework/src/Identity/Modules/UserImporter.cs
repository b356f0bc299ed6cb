using System;
using System.Linq;
using System.Text;
using Novell.Directory.Ldap;
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Common.Interfaces;

namespace Renlaza.Common.Identity
{
    /// <summary>
    /// Importación de usuarios desde un directorio LDAP.
    /// </summary>
    public class UserImporter : IUserImporter
    {
        public bool TestConfig(AuthProviderInfo provider, LdapConfigurationInfo config)
        {
            try
            {
                // A null or blank server makes Open throw ArgumentNullException, which the filter
                // below turns into false.
                using (var directory = LdapDirectory.Open(provider?.Server, config?.Options?.LdapUser, config?.Options?.LdapPassword))
                {
                    // Returns true even when no entry matches. Only connection, bind or search
                    // errors give false.
                    directory.Find(config?.Options?.LdapFilterUser, null, new string[0]);
                    return true;
                }
            }
            catch (Exception ex) when (ex is LdapException || ex is ArgumentException || ex is UriFormatException)
            {
                ExceptionHandler.HandleException(ex, PolicyType.Business, true);
                return false;
            }
        }
    }

    /// <summary>
    /// Conexión a un directorio LDAP (cliente LDAP de Mono).
    /// </summary>
    internal sealed class LdapDirectory : IDisposable
    {
        private readonly LdapConnection Connection = new LdapConnection();

        private string BaseDn;

        private LdapDirectory()
        {
        }

        /// <summary>
        /// Se conecta al servidor (ldap://servidor:puerto/base; sin base se usa la del directorio) y se
        /// autentica con el usuario (DN) y la contraseña; sin usuario la conexión es anónima.
        /// </summary>
        public static LdapDirectory Open(string server, string user, string password)
        {
            if (string.IsNullOrWhiteSpace(server))
            {
                throw new ArgumentNullException(nameof(server));
            }

            var uri = new Uri(server.Contains("://") ? server : "ldap://" + server);
            var directory = new LdapDirectory();
            try
            {
                // Uri reports -1 for schemes with no known default port. Both that case and the
                // default fall back to 389.
                directory.Connection.Connect(uri.Host, uri.IsDefaultPort || uri.Port <= 0 ? 389 : uri.Port);
                // Without a user the connection stays anonymous. With a user, an empty password
                // fails in Bind.
                if (!string.IsNullOrEmpty(user))
                {
                    directory.Bind(user, password);
                }

                // The path is URL-decoded, so "/dc=ex%2Cdc=com" becomes "dc=ex,dc=com".
                directory.BaseDn = Uri.UnescapeDataString(uri.AbsolutePath.Trim('/'));
                if (string.IsNullOrEmpty(directory.BaseDn))
                {
                    // Reads the server's root entry and takes the first naming context. With none,
                    // an empty base searches from the root.
                    directory.BaseDn = directory.Connection.Read(string.Empty, new[] { "namingContexts" }).getAttribute("namingContexts")?.StringValue ?? string.Empty;
                }

                return directory;
            }
            catch
            {
                // Closes the connection on any failure so a failed open leaves nothing connected,
                // then rethrows the original exception.
                directory.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Se autentica con el DN y la contraseña; sin contraseña falla (el directorio la aceptaría como anónima).
        /// </summary>
        public void Bind(string dn, string password)
        {
            // A DN with an empty password is an unauthenticated bind that servers accept. It is
            // reported as invalid credentials instead.
            if (string.IsNullOrEmpty(password))
            {
                throw new LdapException("Empty password", LdapException.INVALID_CREDENTIALS, null);
            }

            Connection.Bind(LdapConnection.Ldap_V3, dn, password);
        }

        /// <summary>
        /// Primera entrada bajo la base que cumple el filtro y, si se indica, el atributo con el valor.
        /// </summary>
        public LdapEntry Find(string filter, string attribute, string[] attributes, string value = null)
        {
            // An empty filter matches every entry. A bare "uid=x" is wrapped into "(uid=x)".
            filter = string.IsNullOrWhiteSpace(filter) ? "(objectClass=*)" : filter.Trim();
            filter = filter.StartsWith("(", StringComparison.Ordinal) ? filter : "(" + filter + ")";
            if (attribute != null)
            {
                // Only the value is escaped. The attribute name is inserted as given.
                filter = "(&" + filter + "(" + attribute + "=" + Escape(value) + "))";
            }

            var results = Connection.Search(BaseDn, LdapConnection.SCOPE_SUB, filter, attributes, false);
            // Only the first match is returned, or null when there is none.
            return results.hasMore() ? results.next() : null;
        }

        public void Dispose()
        {
            if (Connection.Connected)
            {
                Connection.Disconnect();
            }
        }

        /// <summary>
        /// Escapa un valor para un filtro LDAP (RFC 4515).
        /// </summary>
        private static string Escape(string value)
        {
            var result = new StringBuilder();
            foreach (var c in value ?? string.Empty)
            {
                // Each of * ( ) \ and NUL becomes a backslash plus two hex digits, so "a*b"
                // becomes "a\2ab".
                result.Append("*()\\\0".IndexOf(c) >= 0 ? "\\" + ((int)c).ToString("x2") : c.ToString());
            }

            return result.ToString();
        }
    }
}
