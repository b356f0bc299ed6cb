/*
 * Web service endpoints for the signed-in user's session: one closes the current session, the
 * other reports the current identity's full name and role names. Both read the identity and
 * principal already attached to the request rather than taking parameters.
 */
namespace Renlaza.Configuration.Ws
{
    using System;
    using System.Linq;
    using System.Net;
    using System.ServiceModel.Web;
    using Renlaza.Common.Exceptions;
    using Renlaza.Common.Security;
    using Renlaza.Common.Web.Controller;
    using Renlaza.Common.Web.Services;
    using Renlaza.Configuration.Identity.Users.Models;

    /// <summary>
    /// Session service
    /// </summary>
    public class Session : AuthenticatedWebServiceBase, ISessionRemote
    {
        /// <summary>
        /// Logout User
        /// </summary>
        public void Logout()
        {
            Common.Web.Controller.Authentication.CloseSession(true);
        }

        /// <summary>
        /// Obtiene el perfil del usuario que ha ingresado
        /// </summary>
        /// <returns>Data con el perfil del usuario.</returns>
        public UserProfileModel Profile()
        {
            UserProfileModel result = null;
            try
            {
                // Without a current identity the result stays null, and the return turns that into
                // an empty profile, so callers never receive null.
                if (RenlazaIdentity.Current != null)
                {
                    result = new UserProfileModel
                    {
                        UserName = RenlazaIdentity.Current.FullName,
                        Roles = RenlazaPrincipal.Current.Roles.Select(x => x.Name)
                                .ToList(),
                    };
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception, PolicyType.WebService, true);
                // The exception is logged first, then sent to the client as an HTTP 500 fault
                // carrying its message.
                throw new WebFaultException<string>(exception.Message, HttpStatusCode.InternalServerError);
            }

            return result ?? new UserProfileModel();
        }
    }
}
