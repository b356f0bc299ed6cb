// Stands in for WCF's server-side support of operations that return Task or Task<T>, which Mono lacks (it
// serializes the Task object itself). Each such operation is described as returning T (void for Task), and its
// invoker waits for the task and hands back the result; a fault inside the task reaches the error handlers.
namespace Stubs.ServiceModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.Reflection;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.Threading.Tasks;

    /// <summary>Service behaviour that makes Task and Task&lt;T&gt; operations work on REST and SOAP endpoints.</summary>
    public sealed class TaskOperationBehavior : IServiceBehavior
    {
        /// <summary>
        /// Rewrites the return value descriptions. It runs here because Validate is called before the dispatch
        /// operations and their formatters are built from the description.
        /// </summary>
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ServiceEndpoint endpoint in serviceDescription.Endpoints)
            {
                foreach (OperationDescription operation in endpoint.Contract.Operations)
                {
                    Type resultType = GetResultType(operation);
                    if (resultType == null)
                    {
                        continue;
                    }

                    foreach (MessageDescription message in operation.Messages)
                    {
                        if (message.Direction == MessageDirection.Output && message.Body.ReturnValue != null)
                        {
                            message.Body.ReturnValue.Type = resultType;
                        }
                    }
                }
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase dispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                var dispatcher = dispatcherBase as ChannelDispatcher;
                if (dispatcher == null)
                {
                    continue;
                }

                foreach (EndpointDispatcher endpointDispatcher in dispatcher.Endpoints)
                {
                    ContractDescription contract = FindContract(serviceDescription, endpointDispatcher);
                    if (contract == null)
                    {
                        continue;
                    }

                    foreach (DispatchOperation dispatchOperation in endpointDispatcher.DispatchRuntime.Operations)
                    {
                        OperationDescription operation = contract.Operations.Find(dispatchOperation.Name);
                        if (operation != null && GetResultType(operation) != null && !(dispatchOperation.Invoker is TaskOperationInvoker))
                        {
                            dispatchOperation.Invoker = new TaskOperationInvoker(dispatchOperation.Invoker, operation.SyncMethod.ReturnType != typeof(Task));
                        }
                    }
                }
            }
        }

        /// <summary>T for an operation returning Task&lt;T&gt;, void for Task, null otherwise.</summary>
        private static Type GetResultType(OperationDescription operation)
        {
            MethodInfo method = operation.SyncMethod;
            if (method == null || !typeof(Task).IsAssignableFrom(method.ReturnType))
            {
                return null;
            }

            return method.ReturnType.IsGenericType ? method.ReturnType.GetGenericArguments()[0] : typeof(void);
        }

        private static ContractDescription FindContract(ServiceDescription serviceDescription, EndpointDispatcher endpointDispatcher)
        {
            foreach (ServiceEndpoint endpoint in serviceDescription.Endpoints)
            {
                if (endpoint.Contract.Name == endpointDispatcher.ContractName && endpoint.Contract.Namespace == endpointDispatcher.ContractNamespace)
                {
                    return endpoint.Contract;
                }
            }

            return null;
        }

        /// <summary>Waits for the operation's task and returns its result.</summary>
        private sealed class TaskOperationInvoker : IOperationInvoker
        {
            private readonly IOperationInvoker inner;

            private readonly bool hasResult;

            public TaskOperationInvoker(IOperationInvoker inner, bool hasResult)
            {
                this.inner = inner;
                this.hasResult = hasResult;
            }

            public bool IsSynchronous
            {
                get { return true; }
            }

            public object[] AllocateInputs()
            {
                return this.inner.AllocateInputs();
            }

            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                var task = (Task)this.inner.Invoke(instance, inputs, out outputs);
                if (task == null)
                {
                    return null;
                }

                try
                {
                    task.GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    // Mono's dispatcher hands the inner exception of a TargetInvocationException to the error handlers.
                    throw new TargetInvocationException(ex);
                }

                return this.hasResult ? task.GetType().GetProperty("Result").GetValue(task, null) : null;
            }

            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
            {
                throw new NotSupportedException();
            }

            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
            {
                throw new NotSupportedException();
            }
        }
    }
}
