namespace Renlaza.MultiTenant.Entities
{
    using System.Runtime.Serialization;
   
    /// <summary>
    /// The key and value travel as lowercase key and value in the serialized contract.
    /// </summary>
    [DataContract]
    /// <summary>
    /// KeyValuePair model
    /// </summary>
    public class KeyValuePairDto
    {
        /// <summary>
        /// Campo p que almacena el valor de busqueda
        /// </summary>
        [DataMember(Name = "key")]
        public string Key { get; set; }

        /// <summary>
        /// Campo p que almacena el resultado de busqueda
        /// </summary>
        [DataMember(Name = "value")]
        public string Value { get; set; }
    }
}
