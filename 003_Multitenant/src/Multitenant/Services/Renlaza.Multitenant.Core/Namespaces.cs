namespace Renlaza.Multitenant.Entities
{
    /// <summary>
    /// Define los namespaces de la aplicación
    /// </summary>
    public static class Namespaces
    {
        /// <summary>
        /// Namespace de servicios web
        /// </summary>
        public const string WebServices = "http://Renlaza.Common.Multitenant.Services";
    }
}
