// Stands in for the fault handling WCF's WebHttpBehavior does and Mono's does not: a WebFaultException<T> thrown by a
// REST operation answers with its status code and its detail serialized as JSON (DataContractJsonSerializer).
// On SOAP endpoints any FaultException becomes its own SOAP fault (Mono would answer InternalServiceFault).
namespace Stubs.ServiceModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.Net;
    using System.Runtime.Serialization.Json;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.ServiceModel.Web;

    /// <summary>Service behaviour that adds <see cref="WebFaultErrorHandler"/> to every channel dispatcher.</summary>
    public sealed class WebFaultBehavior : IServiceBehavior
    {
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase dispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                var dispatcher = dispatcherBase as ChannelDispatcher;
                if (dispatcher != null && !ContainsHandler(dispatcher))
                {
                    dispatcher.ErrorHandlers.Add(new WebFaultErrorHandler());
                }
            }
        }

        private static bool ContainsHandler(ChannelDispatcher dispatcher)
        {
            foreach (var handler in dispatcher.ErrorHandlers)
            {
                if (handler is WebFaultErrorHandler)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>Writes the reply for a WebFaultException&lt;T&gt; (REST) or a FaultException (SOAP).</summary>
    public sealed class WebFaultErrorHandler : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (version == MessageVersion.None)
            {
                var webFault = error as IWebFault;
                if (webFault == null)
                {
                    return;
                }

                fault = webFault.Detail == null
                    ? Message.CreateMessage(version, (string)null)
                    : Message.CreateMessage(version, null, webFault.Detail, new DataContractJsonSerializer(webFault.DetailType));
                fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
                var http = new HttpResponseMessageProperty { StatusCode = webFault.StatusCode };
                http.Headers[HttpResponseHeader.ContentType] = "application/json";
                fault.Properties.Add(HttpResponseMessageProperty.Name, http);
                return;
            }

            var faultException = error as FaultException;
            if (faultException != null)
            {
                MessageFault messageFault = faultException.CreateMessageFault();
                if (messageFault.Code == null || string.IsNullOrEmpty(messageFault.Code.Name))
                {
                    // Mono gives FaultException(string) an empty fault code, which cannot be written.
                    messageFault = MessageFault.CreateFault(FaultCode.CreateSenderFaultCode(null), messageFault.Reason);
                }

                fault = Message.CreateMessage(version, messageFault, faultException.Action);
            }
        }
    }
}
