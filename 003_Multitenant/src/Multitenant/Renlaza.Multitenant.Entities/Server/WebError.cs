using System.Runtime.Serialization;

namespace Renlaza.Multitenant.Entities
{
    /// <summary>
    ///  Objeto con la información de un error web
    /// </summary>
    [DataContract]
    public class WebError
    {
        /// <summary>
        /// Mensaje de la excepción
        /// </summary>
        [DataMember(Name = "exceptionMessage")]
        public string ExceptionMessage { get; set; }

        /// <summary>
        /// Mensaje del error
        /// </summary>
        [DataMember(Name = "message")]
        public string Message { get; set; }
    }
}
