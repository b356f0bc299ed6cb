#region Usings

using Renlaza.Common.Infraestructure;
using Renlaza.Multitenant.Interfaces;

#endregion

namespace Renlaza.Multitenant.Services
{
    /// <summary>
    ///     Clase encargada de obtener las uri de las licencias maestra
    /// </summary>
    internal class LicenseUriResolver : ILicenseUriResolver
    {
        #region Public Methods

        /// <inheritdoc />
        public string Resolve()
        {
            // The value is read from GlobalSettings on every call. The cast throws if
            // ApplicationContext.Instance is not a ConfigurationInstance.
            var uri = ((ConfigurationInstance)ApplicationContext.Instance).GlobalSettings.GetValue<string>("LicenseServiceUrl");
            return uri;
        }

        #endregion
    }
}
