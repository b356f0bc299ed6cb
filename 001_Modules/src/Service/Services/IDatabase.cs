namespace Renlaza.Configuration.Ws
{
    using Common.Exceptions;
    using MultiTenant.Databases.Models;
    using MultiTenant.Databases.Queries;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    /// <summary>
    /// Data base interface to Get Database configuration
    /// </summary>
    [ServiceContract]
    public interface IDatabase
    {
        /// <summary>
        /// Add a new version and install in databases
        /// </summary>
        /// <param name="stream">stream with file</param>
        /// <returns>Response Command</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "")]
        Task<bool> AddVersion(Stream stream);

        /// <summary>
        /// Get detail with databases configurations
        /// </summary>
        /// <param name="request">Request Command</param>
        /// <returns>Response Command</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "detail")]
        Task<DatabaseVersionDetailModel> GetDetail(GetDatabaseVersionDetailQuery.Request request);

        /// <summary>
        /// Get Package in a stream
        /// </summary>
        /// <param name="request">Request Command</param>
        /// <returns>Response Command</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "package")]
        Task<Stream> GetPackage(GetDatabaseVersionPackageQuery.Request request);

        /// <summary>
        /// Gets the database version list
        /// </summary>
        /// <param name="request">Request Command</param>
        /// <returns>Response Command</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "list")]
        Task<DatabaseVersionListQuery.Response> Search(DatabaseVersionListQuery.Request request);
    }
}
