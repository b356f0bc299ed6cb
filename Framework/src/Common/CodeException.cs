using System;

namespace Renlaza.Common
{
    /// <summary>
    /// Excepción identificada por un código de una enumeración.
    /// </summary>
    /// <typeparam name="TCode">Enumeración de códigos</typeparam>
    [Serializable]
    public class CodeException<TCode> : Exception where TCode : struct
    {
        public CodeException(TCode code) : base(code.ToString())
        {
            Code = code;
        }

        public CodeException(TCode code, Exception innerException) : base(code.ToString(), innerException)
        {
            Code = code;
        }

        /// <summary>
        /// Código del error.
        /// </summary>
        public TCode Code { get; }
    }
}
