using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading.Tasks;
using System.Xml;

namespace Renlaza.Common.ServiceModel
{
    /// <summary>
    /// Base para los clientes de servicios WCF cuyas operaciones devuelven Task o Task&lt;T&gt;.
    /// Cada operación se envía como mensaje SOAP por el canal de petición del enlace y la respuesta
    /// se devuelve como tarea terminada.
    /// </summary>
    /// <typeparam name="T">Contrato del servicio</typeparam>
    public abstract class ServiceClient<T>
        where T : class
    {
        /// <summary>
        /// Descripción del contrato, compartida por todos los clientes del mismo contrato.
        /// </summary>
        private static readonly Lazy<ContractDescription> Contract =
            new Lazy<ContractDescription>(() => ContractDescription.GetContract(typeof(T)));

        /// <summary>
        /// Constructor de la clase ServiceClient.
        /// </summary>
        /// <param name="address">Dirección del servicio</param>
        protected ServiceClient(Uri address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            this.Address = new EndpointAddress(address);
            this.OperationTimeout = TimeSpan.FromMinutes(1);
        }

        /// <summary>
        /// Obtiene la dirección del servicio.
        /// </summary>
        public EndpointAddress Address { get; private set; }

        /// <summary>
        /// Obtiene o establece el tiempo máximo de espera de cada operación.
        /// </summary>
        public TimeSpan OperationTimeout { get; set; }

        /// <summary>
        /// Invoca una operación que no devuelve resultado.
        /// </summary>
        /// <param name="operation">Llamada a la operación sobre el proxy del servicio</param>
        /// <returns>Tarea terminada de la operación; con error si el servicio devolvió un fallo</returns>
        public Task Invoke(Func<T, Task> operation)
        {
            if (operation == null)
            {
                throw new ArgumentNullException(nameof(operation));
            }

            try
            {
                return operation(this.CreateProxy()) ?? Task.FromResult(true);
            }
            catch (Exception ex)
            {
                return FromException<bool>(ex);
            }
        }

        /// <summary>
        /// Invoca una operación que devuelve un resultado.
        /// </summary>
        /// <typeparam name="R">Tipo del resultado</typeparam>
        /// <param name="operation">Llamada a la operación sobre el proxy del servicio</param>
        /// <returns>Tarea terminada con el resultado; con error si el servicio devolvió un fallo</returns>
        public Task<R> Invoke<R>(Func<T, Task<R>> operation)
        {
            if (operation == null)
            {
                throw new ArgumentNullException(nameof(operation));
            }

            try
            {
                return operation(this.CreateProxy()) ?? Task.FromResult(default(R));
            }
            catch (Exception ex)
            {
                return FromException<R>(ex);
            }
        }

        /// <summary>
        /// Obtiene el enlace con el que se llama al servicio.
        /// </summary>
        /// <returns>Enlace WCF</returns>
        protected abstract Binding GetBinding();

        /// <summary>
        /// Crea el proxy transparente del contrato.
        /// </summary>
        /// <returns>Proxy cuyas llamadas se envían al servicio</returns>
        private T CreateProxy()
        {
            return (T)new ChannelProxy(this).GetTransparentProxy();
        }

        /// <summary>
        /// Envía una operación al servicio y lee el valor devuelto.
        /// </summary>
        /// <param name="operation">Descripción de la operación</param>
        /// <param name="arguments">Argumentos de la llamada</param>
        /// <param name="resultType">Tipo del valor devuelto; null si la operación no devuelve nada</param>
        /// <returns>Valor devuelto por el servicio</returns>
        private object Send(OperationDescription operation, object[] arguments, Type resultType)
        {
            Binding binding = this.GetBinding();
            MessageDescription request = operation.Messages.First(m => m.Direction == MessageDirection.Input);
            MessageDescription response = operation.Messages.FirstOrDefault(m => m.Direction == MessageDirection.Output);

            IChannelFactory<IRequestChannel> factory = binding.BuildChannelFactory<IRequestChannel>();
            try
            {
                factory.Open(this.OperationTimeout);
                IRequestChannel channel = factory.CreateChannel(this.Address);
                try
                {
                    channel.Open(this.OperationTimeout);
                    Message message = Message.CreateMessage(binding.MessageVersion, request.Action, new OperationBodyWriter(request.Body, arguments));
                    using (Message reply = channel.Request(message, this.OperationTimeout))
                    {
                        if (reply.IsFault)
                        {
                            MessageFault fault = MessageFault.CreateFault(reply, int.MaxValue);
                            throw new FaultException(fault, reply.Headers.Action);
                        }

                        return ReadResult(reply, response, resultType);
                    }
                }
                finally
                {
                    CloseQuietly(channel);
                }
            }
            finally
            {
                CloseQuietly(factory);
            }
        }

        /// <summary>
        /// Lee el valor devuelto del cuerpo de la respuesta.
        /// </summary>
        /// <param name="reply">Mensaje de respuesta</param>
        /// <param name="response">Descripción del mensaje de respuesta</param>
        /// <param name="resultType">Tipo del valor devuelto; null si la operación no devuelve nada</param>
        /// <returns>Valor devuelto, o el valor por defecto si la respuesta no lo contiene</returns>
        private static object ReadResult(Message reply, MessageDescription response, Type resultType)
        {
            if (resultType == null || response == null || response.Body.ReturnValue == null || reply.IsEmpty)
            {
                return DefaultOf(resultType);
            }

            string resultName = response.Body.ReturnValue.Name;
            string resultNamespace = response.Body.ReturnValue.Namespace ?? Contract.Value.Namespace;

            XmlDictionaryReader reader = reply.GetReaderAtBodyContents();
            if (response.Body.WrapperName != null)
            {
                reader.ReadStartElement();
            }

            for (reader.MoveToContent(); reader.NodeType == XmlNodeType.Element; reader.MoveToContent())
            {
                if (reader.LocalName == resultName && reader.NamespaceURI == resultNamespace)
                {
                    return new DataContractSerializer(resultType, resultName, resultNamespace).ReadObject(reader);
                }

                reader.Skip();
            }

            return DefaultOf(resultType);
        }

        /// <summary>
        /// Obtiene el valor por defecto de un tipo.
        /// </summary>
        /// <param name="type">Tipo; null para ninguno</param>
        /// <returns>Valor por defecto</returns>
        private static object DefaultOf(Type type)
        {
            return type != null && type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <summary>
        /// Cierra un objeto de comunicación, abortándolo si no se puede cerrar.
        /// </summary>
        /// <param name="communicationObject">Canal o factoría</param>
        private static void CloseQuietly(ICommunicationObject communicationObject)
        {
            try
            {
                if (communicationObject.State == CommunicationState.Opened)
                {
                    communicationObject.Close();
                }
                else
                {
                    communicationObject.Abort();
                }
            }
            catch (Exception)
            {
                communicationObject.Abort();
            }
        }

        /// <summary>
        /// Crea una tarea terminada con error.
        /// </summary>
        /// <typeparam name="R">Tipo del resultado de la tarea</typeparam>
        /// <param name="error">Error de la tarea</param>
        /// <returns>Tarea con error</returns>
        private static Task<R> FromException<R>(Exception error)
        {
            var source = new TaskCompletionSource<R>();
            source.SetException(error);
            return source.Task;
        }

        /// <summary>
        /// Crea una tarea terminada del tipo que devuelve la operación.
        /// </summary>
        /// <typeparam name="R">Tipo del resultado de la tarea</typeparam>
        /// <param name="result">Resultado</param>
        /// <param name="error">Error; null si la operación terminó bien</param>
        /// <returns>Tarea terminada</returns>
        private static Task CreateTask<R>(object result, Exception error)
        {
            return error == null ? Task.FromResult(result == null ? default(R) : (R)result) : FromException<R>(error);
        }

        /// <summary>
        /// Proxy transparente del contrato que envía cada llamada al servicio.
        /// </summary>
        private sealed class ChannelProxy : RealProxy
        {
            /// <summary>
            /// Cliente que hace las llamadas.
            /// </summary>
            private readonly ServiceClient<T> Client;

            /// <summary>
            /// Constructor de la clase ChannelProxy.
            /// </summary>
            /// <param name="client">Cliente que hace las llamadas</param>
            public ChannelProxy(ServiceClient<T> client)
                : base(typeof(T))
            {
                this.Client = client;
            }

            /// <summary>
            /// Envía la llamada al servicio y devuelve su resultado como tarea terminada.
            /// </summary>
            /// <param name="msg">Mensaje de la llamada</param>
            /// <returns>Mensaje de retorno</returns>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = (MethodInfo)call.MethodBase;

                OperationDescription operation = FindOperation(method);
                if (operation == null)
                {
                    return new ReturnMessage(new NotSupportedException(string.Format("El método {0} no es una operación del contrato {1}.", method.Name, typeof(T).Name)), call);
                }

                Type resultType = method.ReturnType.IsGenericType ? method.ReturnType.GetGenericArguments()[0] : null;

                object result = null;
                Exception error = null;
                try
                {
                    result = this.Client.Send(operation, call.InArgs, resultType);
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                MethodInfo create = typeof(ServiceClient<T>)
                    .GetMethod(nameof(CreateTask), BindingFlags.NonPublic | BindingFlags.Static)
                    .MakeGenericMethod(resultType ?? typeof(bool));
                result = create.Invoke(null, new object[] { result, error });

                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }

            /// <summary>
            /// Busca la descripción de la operación de un método del contrato.
            /// </summary>
            /// <param name="method">Método del contrato</param>
            /// <returns>Descripción de la operación, o null si el método no es una operación</returns>
            private static OperationDescription FindOperation(MethodInfo method)
            {
                // Mono describe las operaciones Task con SyncMethod (OperationDescription.TaskMethod no está implementado).
                return Contract.Value.Operations.FirstOrDefault(o => o.SyncMethod == method)
                    ?? Contract.Value.Operations.FirstOrDefault(o => o.SyncMethod != null && o.SyncMethod.Name == method.Name);
            }
        }

        /// <summary>
        /// Escribe el cuerpo de la petición: el elemento de la operación con cada argumento.
        /// </summary>
        private sealed class OperationBodyWriter : BodyWriter
        {
            /// <summary>
            /// Descripción del cuerpo del mensaje de petición.
            /// </summary>
            private readonly MessageBodyDescription Body;

            /// <summary>
            /// Argumentos de la llamada, en el orden de las partes del mensaje.
            /// </summary>
            private readonly object[] Arguments;

            /// <summary>
            /// Constructor de la clase OperationBodyWriter.
            /// </summary>
            /// <param name="body">Descripción del cuerpo del mensaje de petición</param>
            /// <param name="arguments">Argumentos de la llamada</param>
            public OperationBodyWriter(MessageBodyDescription body, object[] arguments)
                : base(true)
            {
                this.Body = body;
                this.Arguments = arguments ?? new object[0];
            }

            /// <summary>
            /// Escribe el contenido del cuerpo.
            /// </summary>
            /// <param name="writer">Escritor XML del mensaje</param>
            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                if (this.Body.WrapperName != null)
                {
                    writer.WriteStartElement(this.Body.WrapperName, this.Body.WrapperNamespace);
                }

                foreach (MessagePartDescription part in this.Body.Parts.OrderBy(p => p.Index))
                {
                    object value = part.Index < this.Arguments.Length ? this.Arguments[part.Index] : null;
                    new DataContractSerializer(part.Type, part.Name, part.Namespace).WriteObject(writer, value);
                }

                if (this.Body.WrapperName != null)
                {
                    writer.WriteEndElement();
                }
            }
        }
    }
}
