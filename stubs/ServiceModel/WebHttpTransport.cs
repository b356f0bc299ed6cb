// Stands in for the HTTP transport under WCF REST endpoints, where Mono's falls short: its reply channel makes a
// message only of GET, POST, PUT, DELETE and OPTIONS requests and never answers any other (a PATCH request hangs),
// and a request to the service root without its trailing slash matches the wrong UriTemplate. This transport serves
// the endpoint with System.Net.HttpListener, passes every method to the service, and answers as Mono's does.
namespace Stubs.ServiceModel
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Net;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Service behaviour that serves each REST endpoint (message version None over plain HTTP) through
    /// <see cref="WebHttpTransportBindingElement"/>, keeping the rest of its binding.
    /// </summary>
    public sealed class WebHttpTransportBehavior : IServiceBehavior
    {
        /// <summary>Replaces the transport here: Validate runs before the channel listeners are built.</summary>
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ServiceEndpoint endpoint in serviceDescription.Endpoints)
            {
                if (endpoint.Binding == null || endpoint.Binding.MessageVersion != MessageVersion.None)
                {
                    continue;
                }

                var binding = new CustomBinding(endpoint.Binding);
                var http = binding.Elements.Find<HttpTransportBindingElement>();
                if (http == null || http is HttpsTransportBindingElement || http is WebHttpTransportBindingElement)
                {
                    continue;
                }

                binding.Elements[binding.Elements.IndexOf(http)] = new WebHttpTransportBindingElement(http);
                endpoint.Binding = binding;
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }

    /// <summary>HTTP transport (server side) over System.Net.HttpListener that passes every HTTP method.</summary>
    public sealed class WebHttpTransportBindingElement : HttpTransportBindingElement
    {
        public WebHttpTransportBindingElement(HttpTransportBindingElement settings)
            : base(settings)
        {
        }

        public override BindingElement Clone()
        {
            return new WebHttpTransportBindingElement(this);
        }

        public override bool CanBuildChannelListener<TChannel>(BindingContext context)
        {
            return typeof(TChannel) == typeof(IReplyChannel);
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            if (!this.CanBuildChannelListener<TChannel>(context))
            {
                throw new ArgumentException("Only IReplyChannel is supported: " + typeof(TChannel));
            }

            return (IChannelListener<TChannel>)(object)new Listener(context);
        }

        private static IAsyncResult Begin<T>(Task<T> task, AsyncCallback callback, object state)
        {
            var completion = new TaskCompletionSource<T>(state);
            task.ContinueWith(
                t =>
                {
                    if (t.IsFaulted)
                    {
                        completion.TrySetException(t.Exception.InnerExceptions);
                    }
                    else if (t.IsCanceled)
                    {
                        completion.TrySetCanceled();
                    }
                    else
                    {
                        completion.TrySetResult(t.Result);
                    }

                    callback?.Invoke(completion.Task);
                },
                TaskScheduler.Default);
            return completion.Task;
        }

        private static T End<T>(IAsyncResult result)
        {
            return ((Task<T>)result).GetAwaiter().GetResult();
        }

        /// <summary>Listens on the endpoint's address; hands out a channel per accept, all fed by one queue.</summary>
        private sealed class Listener : ChannelListenerBase<IReplyChannel>
        {
            private readonly HttpListener http = new HttpListener();

            private readonly ConcurrentQueue<HttpListenerContext> received = new ConcurrentQueue<HttpListenerContext>();

            private readonly SemaphoreSlim available = new SemaphoreSlim(0);

            private readonly CancellationTokenSource closing = new CancellationTokenSource();

            private readonly Uri uri;

            public Listener(BindingContext context)
                : base(context.Binding)
            {
                this.uri = new Uri(context.ListenUriBaseAddress, context.ListenUriRelativeAddress ?? string.Empty);
                var encoding = context.Binding.Elements.Find<MessageEncodingBindingElement>() ?? new TextMessageEncodingBindingElement();
                this.Encoder = encoding.CreateMessageEncoderFactory().Encoder;
            }

            public MessageEncoder Encoder { get; }

            public override Uri Uri
            {
                get { return this.uri; }
            }

            /// <summary>The next request; null when the timeout passes or the listener closes.</summary>
            public async Task<HttpListenerContext> ReceiveAsync(TimeSpan timeout)
            {
                try
                {
                    if (!await this.available.WaitAsync(Limit(timeout), this.closing.Token).ConfigureAwait(false))
                    {
                        return null;
                    }
                }
                catch (OperationCanceledException)
                {
                    return null;
                }

                HttpListenerContext context;
                return this.received.TryDequeue(out context) ? context : null;
            }

            protected override void OnOpen(TimeSpan timeout)
            {
                var prefix = this.uri.GetLeftPart(UriPartial.Path);
                this.http.Prefixes.Add(prefix.EndsWith("/", StringComparison.Ordinal) ? prefix : prefix + "/");
                this.http.Start();
                Task.Run(this.AcceptAsync);
            }

            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
            {
                this.OnOpen(timeout);
                return Begin(Task.FromResult(true), callback, state);
            }

            protected override void OnEndOpen(IAsyncResult result)
            {
                End<bool>(result);
            }

            protected override void OnClose(TimeSpan timeout)
            {
                this.OnAbort();
            }

            protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
            {
                this.OnAbort();
                return Begin(Task.FromResult(true), callback, state);
            }

            protected override void OnEndClose(IAsyncResult result)
            {
                End<bool>(result);
            }

            protected override void OnAbort()
            {
                this.closing.Cancel();
                if (this.http.IsListening)
                {
                    this.http.Close();
                }
            }

            protected override IReplyChannel OnAcceptChannel(TimeSpan timeout)
            {
                return this.State == CommunicationState.Opened ? new Channel(this) : null;
            }

            protected override IAsyncResult OnBeginAcceptChannel(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return Begin(Task.FromResult(this.OnAcceptChannel(timeout)), callback, state);
            }

            protected override IReplyChannel OnEndAcceptChannel(IAsyncResult result)
            {
                return End<IReplyChannel>(result);
            }

            protected override bool OnWaitForChannel(TimeSpan timeout)
            {
                return this.State == CommunicationState.Opened;
            }

            protected override IAsyncResult OnBeginWaitForChannel(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return Begin(Task.FromResult(this.OnWaitForChannel(timeout)), callback, state);
            }

            protected override bool OnEndWaitForChannel(IAsyncResult result)
            {
                return End<bool>(result);
            }

            private static TimeSpan Limit(TimeSpan timeout)
            {
                return timeout < TimeSpan.Zero || timeout.TotalMilliseconds > int.MaxValue ? Timeout.InfiniteTimeSpan : timeout;
            }

            private async Task AcceptAsync()
            {
                while (this.http.IsListening)
                {
                    try
                    {
                        this.received.Enqueue(await this.http.GetContextAsync().ConfigureAwait(false));
                        this.available.Release();
                    }
                    catch (Exception) when (!this.http.IsListening)
                    {
                        return;
                    }
                    catch (HttpListenerException)
                    {
                    }
                }
            }
        }

        /// <summary>Receives the listener's requests one at a time.</summary>
        private sealed class Channel : ChannelBase, IReplyChannel
        {
            private readonly Listener listener;

            public Channel(Listener listener)
                : base(listener)
            {
                this.listener = listener;
            }

            public EndpointAddress LocalAddress
            {
                get { return new EndpointAddress(this.listener.Uri); }
            }

            public RequestContext ReceiveRequest()
            {
                return this.ReceiveRequest(this.DefaultReceiveTimeout);
            }

            public RequestContext ReceiveRequest(TimeSpan timeout)
            {
                RequestContext context;
                if (!this.TryReceiveRequest(timeout, out context))
                {
                    throw new TimeoutException();
                }

                return context;
            }

            public IAsyncResult BeginReceiveRequest(AsyncCallback callback, object state)
            {
                return this.BeginReceiveRequest(this.DefaultReceiveTimeout, callback, state);
            }

            public IAsyncResult BeginReceiveRequest(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return this.BeginTryReceiveRequest(timeout, callback, state);
            }

            public RequestContext EndReceiveRequest(IAsyncResult result)
            {
                return End<RequestContext>(result) ?? throw new TimeoutException();
            }

            public bool TryReceiveRequest(TimeSpan timeout, out RequestContext context)
            {
                context = this.ReceiveAsync(timeout).GetAwaiter().GetResult();
                return context != null;
            }

            public IAsyncResult BeginTryReceiveRequest(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return Begin(this.ReceiveAsync(timeout), callback, state);
            }

            public bool EndTryReceiveRequest(IAsyncResult result, out RequestContext context)
            {
                context = End<RequestContext>(result);
                return context != null;
            }

            /// <summary>
            /// These three throw NotSupportedException, unlike WCF's HTTP reply channel, where
            /// WaitForRequest waits up to the timeout for a request without taking it and tells
            /// whether one came.
            /// </summary>
            public bool WaitForRequest(TimeSpan timeout)
            {
                throw new NotSupportedException();
            }

            public IAsyncResult BeginWaitForRequest(TimeSpan timeout, AsyncCallback callback, object state)
            {
                throw new NotSupportedException();
            }

            public bool EndWaitForRequest(IAsyncResult result)
            {
                throw new NotSupportedException();
            }

            protected override void OnAbort()
            {
            }

            protected override void OnClose(TimeSpan timeout)
            {
            }

            protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return Begin(Task.FromResult(true), callback, state);
            }

            protected override void OnEndClose(IAsyncResult result)
            {
                End<bool>(result);
            }

            protected override void OnOpen(TimeSpan timeout)
            {
            }

            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return Begin(Task.FromResult(true), callback, state);
            }

            protected override void OnEndOpen(IAsyncResult result)
            {
                End<bool>(result);
            }

            /// <summary>The next request as a message; a request whose body cannot be read is answered 400 here.</summary>
            private async Task<RequestContext> ReceiveAsync(TimeSpan timeout)
            {
                while (true)
                {
                    var http = await this.listener.ReceiveAsync(timeout).ConfigureAwait(false);
                    if (http == null)
                    {
                        return null;
                    }

                    try
                    {
                        return new Context(this.listener, http);
                    }
                    catch (Exception ex)
                    {
                        var body = Encoding.UTF8.GetBytes(ex.Message);
                        http.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                        http.Response.ContentType = "text/plain; charset=utf-8";
                        http.Response.ContentLength64 = body.Length;
                        http.Response.OutputStream.Write(body, 0, body.Length);
                        http.Response.Close();
                    }
                }
            }
        }

        /// <summary>One request and its answer, written as Mono's transport writes it.</summary>
        private sealed class Context : RequestContext
        {
            private readonly Listener listener;

            private readonly HttpListenerContext http;

            private readonly Message request;

            public Context(Listener listener, HttpListenerContext http)
            {
                this.listener = listener;
                this.http = http;

                var incoming = http.Request;
                // The body is read with no check against the binding's MaxReceivedMessageSize,
                // unlike WCF's HTTP transport, which answers a larger request with 413; 0x10000
                // here is only the encoder's limit on the size of headers.
                this.request = incoming.HasEntityBody
                    ? listener.Encoder.ReadMessage(incoming.InputStream, 0x10000, incoming.ContentType)
                    : Message.CreateMessage(MessageVersion.None, (string)null);
                this.request.Headers.To = this.Target(incoming.Url);
                this.request.Properties.Via = listener.Uri;
                var property = new HttpRequestMessageProperty { Method = incoming.HttpMethod, QueryString = incoming.Url.Query.TrimStart('?') };
                property.Headers.Add(incoming.Headers);
                this.request.Properties.Add(HttpRequestMessageProperty.Name, property);
                this.request.Properties.Add(RemoteEndpointMessageProperty.Name, new RemoteEndpointMessageProperty(incoming.RemoteEndPoint.Address.ToString(), incoming.RemoteEndPoint.Port));
            }

            public override Message RequestMessage
            {
                get { return this.request; }
            }

            public override void Reply(Message message)
            {
                this.Reply(message, TimeSpan.Zero);
            }

            /// <summary>
            /// The timeout is not used: the body is written and the response closed on the calling
            /// thread however long that takes, unlike WCF's HTTP transport, which throws a
            /// TimeoutException for a reply that runs past it.
            /// </summary>
            public override void Reply(Message message, TimeSpan timeout)
            {
                var response = this.http.Response;
                if (message == null)
                {
                    response.StatusCode = (int)HttpStatusCode.Accepted;
                    response.Close();
                    return;
                }

                var body = new MemoryStream();
                this.listener.Encoder.WriteMessage(message, body);
                response.ContentType = this.listener.Encoder.ContentType;
                var suppressBody = false;
                object value;
                if (message.Properties.TryGetValue(HttpResponseMessageProperty.Name, out value))
                {
                    var property = (HttpResponseMessageProperty)value;
                    var contentType = property.Headers[HttpResponseHeader.ContentType];
                    if (contentType != null)
                    {
                        response.ContentType = contentType;
                    }

                    foreach (string name in property.Headers.AllKeys)
                    {
                        if (!string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            response.Headers[name] = property.Headers[name];
                        }
                    }

                    if (property.StatusCode != default(HttpStatusCode))
                    {
                        response.StatusCode = (int)property.StatusCode;
                    }

                    if (!string.IsNullOrEmpty(property.StatusDescription))
                    {
                        response.StatusDescription = property.StatusDescription;
                    }

                    suppressBody = property.SuppressEntityBody;
                }

                if (message.IsFault)
                {
                    response.StatusCode = (int)HttpStatusCode.InternalServerError;
                }

                if (!suppressBody)
                {
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body.GetBuffer(), 0, (int)body.Length);
                }

                response.Close();
            }

            public override IAsyncResult BeginReply(Message message, AsyncCallback callback, object state)
            {
                return this.BeginReply(message, TimeSpan.Zero, callback, state);
            }

            public override IAsyncResult BeginReply(Message message, TimeSpan timeout, AsyncCallback callback, object state)
            {
                this.Reply(message, timeout);
                return Begin(Task.FromResult(true), callback, state);
            }

            public override void EndReply(IAsyncResult result)
            {
                End<bool>(result);
            }

            public override void Abort()
            {
                this.http.Response.Abort();
            }

            public override void Close()
            {
                this.Close(TimeSpan.Zero);
            }

            public override void Close(TimeSpan timeout)
            {
                try
                {
                    this.http.Response.Close();
                }
                catch (ObjectDisposedException)
                {
                }
            }

            /// <summary>The service root asked without its trailing slash gets it, so that it matches the template "".</summary>
            private Uri Target(Uri url)
            {
                var root = this.listener.Uri.AbsolutePath.TrimEnd('/');
                return url.AbsolutePath == root ? new UriBuilder(url) { Path = root + "/" }.Uri : url;
            }
        }
    }
}
