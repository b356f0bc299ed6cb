using System;

namespace Renlaza.Common.Exceptions
{
    /// <summary>
    /// Error de acceso a datos identificado por un código.
    /// </summary>
    [Serializable]
    public class DataAccessException : CodeException<DataAccessException.CodeEnum>
    {
        /// <summary>
        /// Códigos de error de acceso a datos.
        /// </summary>
        public enum CodeEnum
        {
            /// <summary>
            /// El registro ya existe.
            /// </summary>
            Exists = 1,

            /// <summary>
            /// El registro no existe.
            /// </summary>
            NotFound = 2,

            /// <summary>
            /// El cliente ya tiene una sublicencia de la licencia.
            /// </summary>
            LicenseSublicenseRegister = 3
        }

        public DataAccessException(CodeEnum code) : base(code)
        {
        }
    }
}
