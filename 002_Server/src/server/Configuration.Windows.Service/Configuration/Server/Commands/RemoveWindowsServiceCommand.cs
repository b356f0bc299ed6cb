/*
 * Stops and deletes a Windows service if it is installed, and returns the delete helper's code, or
 * 0 when no such service exists.
 */
using Renlaza.Configuration.Infraestructure;
using MediatR;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace Renlaza.Configuration.Server.Commands
{
    public static class RemoveWindowsServiceCommand
    {
        public class Request : IRequest<int>
        {
            public string ServiceName { get; set; }
        }

        public class Handler : IAsyncRequestHandler<Request, int>
        {
            public async Task<int> Handle(Request message)
            {
                var errorCode = 0;
                // The code is set inside Task.Run and read after the await, so the return sees the
                // delete result.
                await Task.Run(() =>
                {
                    using (var existingService = ServiceControllerExt.GetService(message.ServiceName))
                    {
                        if (existingService != null)
                        {
                            existingService.StopAndWait();

                            errorCode = ServiceControllerExt.Delete(message.ServiceName);
                        }
                    }
                });
                return errorCode;
            }
        }
    }
}
