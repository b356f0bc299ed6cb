// Stands in for System.ServiceModel.Web.WebFaultException<T> (System.ServiceModel.Web.dll), which Mono lacks.
// WebFaultBehavior turns it into the HTTP answer WCF gives: its status code and its detail as JSON.
namespace System.ServiceModel.Web
{
    using System.Net;

    public class WebFaultException<T> : FaultException<T>, IWebFault
    {
        public WebFaultException(T detail, HttpStatusCode statusCode)
            : base(detail)
        {
            this.StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }

        object IWebFault.Detail
        {
            get { return this.Detail; }
        }

        Type IWebFault.DetailType
        {
            get { return typeof(T); }
        }
    }

    /// <summary>What WebFaultBehavior reads from any WebFaultException&lt;T&gt;.</summary>
    internal interface IWebFault
    {
        HttpStatusCode StatusCode { get; }

        object Detail { get; }

        Type DetailType { get; }
    }
}
