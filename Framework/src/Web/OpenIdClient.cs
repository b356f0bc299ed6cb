using Renlaza.Common.SSO;

namespace Renlaza.Common.SSO
{
    /// <summary>
    /// Configuración del emisor de los tokens de sesión.
    /// </summary>
    public class IssuerConfiguration
    {
        /// <summary>
        /// Nombre del emisor.
        /// </summary>
        public string Issuer { get; set; }

        /// <summary>
        /// Llave con que se firman los tokens.
        /// </summary>
        public string IssuerKey { get; set; }

        /// <summary>
        /// Cabecera HTTP en que llega el token.
        /// </summary>
        public string Header { get; set; }
    }
}

namespace Renlaza.Common.SSO.OpenIdClient
{
    /// <summary>
    /// Configuración del emisor en uso (la de <see cref="Web.OpenIdClient.IssuerConfiguration"/>).
    /// </summary>
    public static class IssuerConfiguration
    {
        /// <summary>
        /// Llave con que se firman los tokens.
        /// </summary>
        public static string IssuerKey => Web.OpenIdClient.IssuerConfiguration?.IssuerKey;
    }
}

namespace Renlaza.Common.Web
{
    /// <summary>
    /// Cliente OpenID de la aplicación web.
    /// </summary>
    public static class OpenIdClient
    {
        /// <summary>
        /// Configuración del emisor de los tokens, asignada al iniciar la aplicación.
        /// </summary>
        public static IssuerConfiguration IssuerConfiguration { get; set; }
    }
}
