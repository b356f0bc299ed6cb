/*
 * Pauses the named Windows service through PauseAndWait, called inside Task.Run, so the handler's
 * task completes only after that call returns.
 */
using Renlaza.Configuration.Infraestructure;
using MediatR;
using System;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace Renlaza.Configuration.Server.Commands
{
    public static class PauseWindowsServiceCommand
    {
        public class Request : IRequest
        {
            public string ServiceName { get; set; }
        }

        public class Handler : IAsyncRequestHandler<Request>
        {
            public const int Attemps = 30;

            public async Task Handle(Request message)
            {
                await Task.Run(() =>
                {
                    // The controller is disposed whether the wait succeeds or throws.
                    using (ServiceController service = new ServiceController(message.ServiceName))
                    {
                        service.PauseAndWait();
                    }
                });

            }
        }
    }
}
