namespace Renlaza.Multitenant.Interfaces
{
    /// <summary>
    /// Define el resolutor de URIs para descargar comprobantes.
    /// </summary>
    public interface ILicenseUriResolver
    {
        /// <summary>
        /// Obtiene la URI de recurso apropiada.
        /// </summary>
        string Resolve();
    }
}
