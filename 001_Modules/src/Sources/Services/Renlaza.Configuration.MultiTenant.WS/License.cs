namespace Renlaza.Configuration.Ws
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Net.Http;
    using Renlaza.Common.Security;
    using Renlaza.Common.Web.Services;
    using Renlaza.MultiTenant.Licenses.Models;
    using Renlaza.MultiTenant.Licenses.Queries;
    using Renlaza.MultiTenant.Licenses.Commands;
    using Renlaza.Common.Extensions;
    using MediatR;
    using System.ServiceModel.Web;
    using System.IO;
    using System.Net.Mime;
    using Renlaza.Common.Util;

    /// <summary>
    /// Class License.
    /// </summary>
    public class License : AuthenticatedWebServiceBase, ILicenseRemote
    {
        /// <summary>
        /// Instancia de mediator
        /// </summary>
        public readonly IMediator Mediator;

        /// <summary>
        /// Inicializa un nuevo licenciamiento
        /// </summary>
        /// <param name="mediator">instancia mediator</param>
        public License(IMediator mediator)
        {
            // Every operation forwards a request through this mediator. Each method catches all
            // exceptions and passes them to WebServiceBase.HandleException, so it returns its
            // default (false or null) only if that handler returns without throwing.
            this.Mediator = mediator;
        }

        /// <summary>
        /// Eliminar licencia por id
        /// </summary>
        /// <param name="licenseId">id de la llave</param>
        /// <returns>true si se elimina exitosamente, false sino</returns>
        public async Task<bool> DeleteLicense(string licenseId)
        {
            var result = false;
            try
            {
                // The string id goes through Parse(0) before the command is built, so the delete
                // command always carries an integer id.
                await this.Mediator.Send(new DeleteLicenseCommand.Request
                {
                    Id = licenseId.Parse(0)
                });
                // Set only after Send completes, so a failure in the handler leaves result false.
                result = true;
            }
            catch (Exception ex)
            {
                WebServiceBase.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Distribuir el licenciamiento
        /// </summary>
        /// <param name="request">Objeto request de distribución</param>
        /// <returns>true si la distribución es exitosa</returns>
        public async Task<bool> Distribution(DistributeLicenseCommand.Request request)
        {
            var result = false;
            try
            {
                await this.Mediator.Send(request);
                result = true;
            }
            catch (Exception ex)
            {
                WebServiceBase.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Distribuir el licenciamiento de los tenants
        /// </summary>
        /// <param name="id">Id de licencia maestra</param>
        /// <param name="request">Lista de request de distribución</param>
        /// <returns>true si la distribución es exitosa</returns>
        public async Task<bool> Distributions(string id, DistributeLicensesCommand.Request request)
        {
            var result = false;
            try
            {
                // The master licence id comes from the route, not from the body.
                var parent = Validator.Parse<int>(id, "id");
                // A null body sends nothing but still reports success.
                if (request != null)
                {                    
                    foreach (var item in request)
                    {
                        // Every entry is tied to the route's master licence, overwriting any
                        // ParentId the client sent.
                        item.ParentId = parent;
                    }

                    // All entries go in one command rather than one per tenant.
                    await this.Mediator.Send(request);
                }
                
                result = true;
            }
            catch (Exception ex)
            {
                WebServiceBase.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Obtiene la distribución consolidada de los tenants
        /// </summary>
        /// <param name="id">id de licencia maestra</param>
        /// <returns>Distribución consolidada de licencias de tenants</returns>
        public async Task<LicenseDistributionModel> GetConsolidate(string id)
        {
            LicenseDistributionModel result = null;
            try
            {
                // Both queries use the same parsed id. The first returns the tenant licences under
                // this master and the second returns the master itself.
                var childs = await this.Mediator.Send(new ChildLicenseListQuery.Request { Id = id.Parse(0) });
                var master = await this.Mediator.Send(new MasterLicenseQuery.Request { Id = id.Parse(0) });
                // This computes what is left to distribute: each master feature minus the
                // children's consolidated value. For example, 10 on the master minus 4 already
                // given out leaves 6.
                foreach (var parentFeature in master.Distribution.Features)
                {
                    var feature = childs.Consolidate.Features.FirstOrDefault(
                        x => x.Code == parentFeature.Code);
                    // Features that no tenant has received keep the master's full value.
                    if(feature != null) 
                    {
                        // This changes the master model returned by the query. The result goes
                        // negative if the children hold more than the master.
                        parentFeature.Value -= feature.Value;
                    }                    
                }

                // Concurrent and named seats are reduced the same way, e.g. 50 concurrent minus 20
                // distributed gives 30.
                master.Distribution.Concurrency -= childs.Consolidate.Concurrency;
                master.Distribution.Named -= childs.Consolidate.Named;

                result = master.Distribution;
            }
            catch (Exception ex)
            {
                WebServiceBase.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Obtiene las licencias de los tenants
        /// </summary>
        /// <param name="id">id de la licencia maestra</param>
        /// <returns>Distribución de las licencias de tenants</returns>
        public async Task<ChildLicenseListQuery.Response> GetSubByParent(string id)
        {
            ChildLicenseListQuery.Response response = null;
            try
            {
                response =
                    await this.Mediator.Send(new ChildLicenseListQuery.Request { Id = id.Parse(0) });
            }
            catch (Exception ex)
            {
                WebServiceBase.HandleException(ex);
            }

            return response;
        }

        /// <summary>
        /// Obtiene las licencias de los tenant que lo contengan
        /// </summary>
        /// <param name="request">Objeto request con parametros de busqueda para filtrar resultados</param>
        /// <param name="tenantId">Id del tenant</param>
        /// <returns>lista de las licencias del tenant</returns>
        public async Task<TenantLicenseListQuery.Response> GetSubByTenant(string tenantId, TenantLicenseListQuery.Request request)
        {
            TenantLicenseListQuery.Response response = null;
            try
            {
                // The tenant id from the route overrides any TenantId in the body. A null body
                // throws here and goes to the handler.
                request.TenantId = tenantId.Parse(0);
                response = await this.Mediator.Send(request);
            }
            catch (Exception ex)
            {
                WebServiceBase.HandleException(ex);
            }

            return response;
        }

        /// <summary>
        /// Obtiene machine key
        /// </summary>
        /// <returns>machine key</returns>
        public async Task<Stream> MachineKey()
        {
            Stream response = null;

            try
            {
                // Taken before the await so the header is written through the context of the
                // incoming call.
                var wc = WebOperationContext.Current;
                var data = await this.Mediator.Send(new GenerateMachineKeyCommand.Request());
                // The stream is handed to WCF as the response body and is not disposed here.
                response = new MemoryStream(data); 
                // Marks the body as a download named machinekey.amk, with its byte length as Size.
                wc.OutgoingResponse.Headers.Add("Content-Disposition",
                new ContentDisposition("attachment")
                {
                    FileName = "machinekey.amk", Size = data.Length
                }.ToString());
            }
            catch (Exception ex)
            {
                WebServiceBase.HandleException(ex);
            }

            return response;
        }

        /// <summary>
        /// Registrar licencia
        /// </summary>
        /// <param name="stream">licencia</param>
        /// <returns>bool true si es exitoso</returns>
        public async Task<bool> Register(Stream stream)
        {
            var result = false;
            try
            {
                // The content type must carry the multipart boundary for the body to be split.
                var multipart = await MultipartRequest.Parse(stream, WebOperationContext.Current.IncomingRequest.ContentType);

                // With no file part, nothing is registered and false is returned. Form fields are
                // ignored.
                if (multipart.Files.Any())
                {
                    using (var ms = new MemoryStream())
                    {
                        // Only the first file is used. Its bytes are copied into memory so the
                        // command receives a byte array.
                        await multipart.Files.FirstOrDefault().Value.InputStream.CopyToAsync(ms);
                        await this.Mediator.Send(new RegisterLicenseCommand.Request
                        {
                            Data = ms.ToArray()
                        });
                    }

                    result = true;
                }
            }
            catch (Exception ex)
            {
                WebServiceBase.HandleException(ex);
            }
            
            return result;
        }

        /// <summary>
        /// Buscar licencia
        /// </summary>
        /// <param name="request">parametros de busqueda</param>
        /// <returns>lista de licencias</returns>
        public async Task<MasterLicenseListQuery.Response> Search(MasterLicenseListQuery.Request request)
        {
            MasterLicenseListQuery.Response response = null;
            try
            {
                response = await this.Mediator.Send(request);
            }
            catch (Exception ex)
            {
                WebServiceBase.HandleException(ex);
            }

            return response;
        }
    }
}
