using System;

namespace Renlaza.Common.Exceptions
{
    /// <summary>
    /// Códigos de error del inicio de sesión.
    /// </summary>
    public enum AuthenticationCode
    {
        /// <summary>
        /// Usuario o contraseña incorrectos.
        /// </summary>
        InvalidCredentials = 1,

        /// <summary>
        /// El usuario está inactivo.
        /// </summary>
        InactiveUser = 2,

        /// <summary>
        /// El proveedor de autenticación no existe, está deshabilitado o no es de un tipo soportado.
        /// </summary>
        InvalidProvider = 3
    }

    /// <summary>
    /// Códigos de error de licencia.
    /// </summary>
    public enum LicenseCode
    {
        /// <summary>
        /// No hay una licencia válida para la aplicación.
        /// </summary>
        InvalidLicense = 1
    }

    /// <summary>
    /// Error en el inicio de sesión.
    /// </summary>
    [Serializable]
    public class AuthenticationException : CodeException<AuthenticationCode>
    {
        public AuthenticationException(AuthenticationCode code) : base(code)
        {
        }

        public AuthenticationException(AuthenticationCode code, Exception innerException) : base(code, innerException)
        {
        }
    }

    /// <summary>
    /// Error de licencia en el inicio de sesión.
    /// </summary>
    [Serializable]
    public class LicenseException : CodeException<LicenseCode>
    {
        public LicenseException(LicenseCode code) : base(code)
        {
        }
    }
}
