namespace Renlaza.Configuration.Ws
{
    using Configuration;
    using Configuration.Entities;
    using Configuration.Identity.Users.Models;
    using Common.Exceptions;
    using Common.SSO.OpenIdClient;
    using Common.Web.Services;
    using Unity;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Define la interface para las sesiones
    /// </summary>
    [ServiceContract(Namespace = "http://Renlaza.Common.Web.Services")]
    public interface ISessionRemote
    {
        /// <summary>
        /// Cierra la sesión
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "logout", Method = "GET")]
        void Logout();

        /// <summary>
        /// Obtiene los datos del usuario actual
        /// </summary>
        /// <returns>Retorna los datos del usuario</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "profile", Method = "GET")]
        UserProfileModel Profile();
    }
}
