/*
 * Starts the named Windows service through StartAndWait, called inside Task.Run, so the handler's
 * task finishes only after that call returns.
 */
using Renlaza.Configuration.Infraestructure;
using log4net;
using MediatR;
using System;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace Renlaza.Configuration.Server.Commands
{
    public static class StartWindowsServiceCommand
    {
        public class Request : IRequest
        {
            public string ServiceName { get; set; }
        }

        public class Handler : IAsyncRequestHandler<Request>
        {
            public async Task Handle(Request message)
            {
                await Task.Run(() =>
                {
                    // The controller is disposed whether the wait succeeds or throws.
                    using (ServiceController service = new ServiceController(message.ServiceName))
                    {
                        service.StartAndWait();
                    }
                });

            }
        }
    }
}
