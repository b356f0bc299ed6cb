// Stand-in for MediatR 3's IAsyncRequestHandler interfaces (not served), handed on to MediatR 5.1.0:
// an IRequestHandler of MediatR 5 that runs the IAsyncRequestHandler resolved for the request.
using System.Threading;
using System.Threading.Tasks;

namespace MediatR
{
    /// <summary>MediatR 3 handler of a request with a response.</summary>
    public interface IAsyncRequestHandler<in TRequest, TResponse> where TRequest : IRequest<TResponse>
    {
        Task<TResponse> Handle(TRequest message);
    }

    /// <summary>MediatR 3 handler of a request without a response.</summary>
    public interface IAsyncRequestHandler<in TRequest> where TRequest : IRequest
    {
        Task Handle(TRequest message);
    }

    /// <summary>MediatR 5 handler that hands a request on to its MediatR 3 handler.</summary>
    public class AsyncRequestHandlerAdapter<TRequest, TResponse> : IRequestHandler<TRequest, TResponse> where TRequest : IRequest<TResponse>
    {
        private readonly ServiceFactory Factory;

        public AsyncRequestHandlerAdapter(ServiceFactory factory)
        {
            Factory = factory;
        }

        public async Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken)
        {
            if (typeof(TResponse) == typeof(Unit) && request is IRequest)
            {
                dynamic handler = Factory(typeof(IAsyncRequestHandler<>).MakeGenericType(typeof(TRequest)));
                await (Task)handler.Handle((dynamic)request);
                return default(TResponse);
            }

            return await ((IAsyncRequestHandler<TRequest, TResponse>)Factory(typeof(IAsyncRequestHandler<TRequest, TResponse>))).Handle(request);
        }
    }
}
