using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using Renlaza.Common.Entities;
using Renlaza.Common.ServiceModel;

namespace Renlaza.Common.Business
{
    /// <summary>
    /// Contrato del servicio de licencias.
    /// </summary>
    [ServiceContract(Namespace = LicenseNamespace.Value)]
    public interface ILicenseService
    {
        /// <summary>
        /// Elimina una licencia.
        /// </summary>
        [OperationContract]
        Task Delete(int id);

        /// <summary>
        /// Distribuye una licencia hacia un cliente.
        /// </summary>
        [OperationContract]
        Task Distribute(LicenseDistributionInfo distribution);

        /// <summary>
        /// Indica si el cliente ya tiene una sublicencia de la licencia.
        /// </summary>
        [OperationContract]
        Task<bool> ExistSublicense(LicenseDistributionInfo distribution);

        /// <summary>
        /// Obtiene una licencia.
        /// </summary>
        [OperationContract]
        Task<LicenseInfo> GetById(int tenantId, int id);

        /// <summary>
        /// Obtiene las sublicencias de una licencia.
        /// </summary>
        [OperationContract]
        Task<List<LicenseInfo>> GetByParent(int parentId);

        /// <summary>
        /// Genera la llave de la máquina para solicitar una licencia.
        /// </summary>
        [OperationContract]
        Task<byte[]> GetMachineKey();

        /// <summary>
        /// Busca licencias de un cliente (0: maestras) y de una licencia padre.
        /// </summary>
        [OperationContract]
        Task<ListDataInfo<LicenseInfo>> MasterSearch(int tenantId, int? parentId, BasicSearchInfo search);

        /// <summary>
        /// Registra un archivo de licencia.
        /// </summary>
        [OperationContract]
        Task Register(byte[] data);
    }

    /// <summary>
    /// Cliente del servicio de licencias (SOAP, BasicHttpBinding).
    /// </summary>
    public class LicenseServiceClient : ServiceClient<ILicenseService>
    {
        /// <summary>
        /// Crea el cliente para la dirección del servicio.
        /// </summary>
        /// <param name="address">Dirección del servicio de licencias</param>
        public LicenseServiceClient(string address) : base(new Uri(address))
        {
        }

        protected override Binding GetBinding()
        {
            var binding = new BasicHttpBinding(Address.Uri.Scheme == Uri.UriSchemeHttps ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue
            };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            return binding;
        }
    }
}
