using System;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using Renlaza.Common.Entities;
using Renlaza.Common.Web.Services;
using Renlaza.MultiTenant.Databases.Commands;
using Renlaza.MultiTenant.Databases.Models;
using Renlaza.MultiTenant.Databases.Queries;
using MediatR;

namespace Renlaza.Configuration.Ws
{
    /// <summary>
    /// Implements the <see cref="IDatabase"/>
    /// </summary>
    public class Database : AuthenticatedWebServiceBase, IDatabase
    {
        #region properties

        /// <summary>
        /// Stores the instance of the mediator
        /// </summary>
        private readonly IMediator Mediator;

        #endregion

        #region constructors

        /// <summary>
        /// Initialize a new instance of <see cref="Database"/>
        /// </summary>
        /// <param name="mediator">Instance of the mediator</param>
        public Database(IMediator mediator)
        {
            this.Mediator = mediator;
        }

        #endregion

        #region methods

        /// <summary>
        /// Method used for add a database version
        /// </summary>
        /// <param name="stream">Stream that represents the file data</param>
        public async Task<bool> AddVersion(Stream stream)
        {
            bool response = false;
            try
            {
                // The body arrives as a raw multipart stream, and the boundary comes from the
                // request's Content-Type. That header is read before the await, while the WCF
                // operation context is still current.
                var requestParser = await MultipartRequest.Parse(stream, WebOperationContext.Current.IncomingRequest.ContentType);
                // With no file part, the mediator is never called and false is returned.
                bool isFile = requestParser.Files.Any();

                if (isFile)
                {
                    // Only the first file is used; any other files are ignored. Its key becomes
                    // the stored file name.
                    var file = requestParser.Files.FirstOrDefault();
                    var request = new AddDatabaseVersionCommand.Request
                    {
                        FileName = file.Key,
                        File = file.Value.InputStream,
                    };

                    response = await Mediator.Send(request);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return response;
        }

        /// <summary>
        /// Method for obtain the detail of a database version
        /// </summary>
        /// <param name="request">Search filter</param>
        public async Task<DatabaseVersionDetailModel> GetDetail(GetDatabaseVersionDetailQuery.Request request)
        {
            DatabaseVersionDetailModel response = null;
            try
            {
                // A null request, for example from an empty body, yields null without running the
                // query.
                if (request != null)
                {
                    response = await Mediator.Send(request);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return response;
        }

        /// <summary>
        /// Method for obtain the package of a database version
        /// </summary>
        /// <param name="request">Search filter</param>
        /// <returns>Stream</returns>
        public async Task<Stream> GetPackage(GetDatabaseVersionPackageQuery.Request request)
        {
            Stream response = null;
            try
            {
                // Captured before the await, so the header below goes to this request's context
                // even if the continuation runs on another thread.
                var currentContext = WebOperationContext.Current;

                if (request != null)
                {
                    var mediatorPackageResponse = await Mediator.Send(request);
                    response = mediatorPackageResponse.Stream;

                    // The attachment disposition makes clients download the stream under the
                    // package's file name. It is added only when a package was returned.
                    currentContext.OutgoingResponse.Headers.Add("Content-Disposition", new ContentDisposition("attachment")
                    {
                        FileName = mediatorPackageResponse.FileName,
                        Size = mediatorPackageResponse.Size
                    }.ToString());
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return response;
        }

        /// <summary>
        /// Method for obtain all the database versions
        /// </summary>
        /// <param name="request">Search filter</param>
        public async Task<DatabaseVersionListQuery.Response> Search(DatabaseVersionListQuery.Request request)
        {
            // Stays null if the query fails and HandleException returns.
            DatabaseVersionListQuery.Response response = null;
            try
            {
                response = await Mediator.Send(request);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return response;
        }

        #endregion
    }
}
