/*
 * Turns the principal of the current session into a JWT signed with HS256 under
 * IssuerConfiguration.IssuerKey. StartSessionCommand sends this query right after a successful
 * login. The token is null when there is no current principal, and also when an exception occurs,
 * as long as CommandExceptionHandler returns.
 */
namespace Renlaza.Configuration.Identity.Authentication.Queries
{
    using Authentication.Models;
    using Common.Exceptions;
    using Common.Extensions;
    using Common.SSO.OpenIdClient;
    using Common.Security;
    using JWT;
    using MediatR;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// GetTokenQuery class
    /// </summary>
    public static class GetTokenQuery
    {
        /// <summary>
        /// Handler implementation
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, string>
        {
            /// <summary>
            /// Manejador
            /// </summary>
            /// <param name="message">Mensaje de solicitud</param>
            /// <returns>Retorna el resultado de la solicitud</returns>
            public async Task<string> Handle(Request message)
            {
                string token = null;

                try
                {
                    RenlazaPrincipal principal = RenlazaPrincipal.Current;
                    // With no authenticated principal, no token is built and null is returned.
                    if (principal != null)
                    {
                        // The claims are the expiration converted to a Unix offset, the identity's
                        // full name, the identity name as subject, and the name of every
                        // permission held.
                        token = JsonWebToken.Encode(
                            new TokenModel()
                            {
                                ExpirationDate = principal.Expiration.ToUnixOffset(),
                                Name = principal.RenlazaIdentity.FullName,
                                Subject = principal.RenlazaIdentity.Name,
                                Permissions = principal.Permissions.Select(x => x.Name).ToList()
                            },
                            IssuerConfiguration.IssuerKey,
                            JwtHashAlgorithm.HS256);
                    }
                }
                catch (Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }

                return token;
            }
        }

        /// <summary>
        /// Request
        /// </summary>
        public class Request : IRequest<string>
        {
        }
    }
}
