/*
 * A WCF client for IConfigurationRemote whose endpoint comes from a base address string and whose
 * binding is picked from the shared WcfConfiguration by that address's scheme.
 */
namespace Renlaza.Multitenant
{
    using Renlaza.Common.ServiceModel;
    using Renlaza.Multitenant.Interfaces;
    using Renlaza.Multitenant.WS;
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public class ConfigurationClient : ServiceClient<IConfigurationRemote>
    {
        public ConfigurationClient(string baseAddress) : base(new Uri(baseAddress))
        {
            this.OperationTimeout = TimeSpan.FromMinutes(10);
        }

        protected override Binding GetBinding()
        {
            // Any scheme other than https, such as http, gets the plain HTTP binding.
            return Address.Uri.Scheme == Uri.UriSchemeHttps ? WcfConfiguration.Instance.HttpsBinding : WcfConfiguration.Instance.HttpBinding;
        }
    }
}
