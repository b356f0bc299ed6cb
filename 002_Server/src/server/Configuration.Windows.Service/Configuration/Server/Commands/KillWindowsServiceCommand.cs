/*
 * Forcibly ends the process of a Windows service, finding that process through a WMI query on the
 * service name.
 */
using Renlaza.Configuration.Infraestructure;
using MediatR;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Renlaza.Configuration.Server.Commands
{
    public static class KillWindowsServiceCommand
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
                    // Backslashes and single quotes are escaped so the name can sit inside the
                    // quoted WQL condition; a null name becomes an empty string.
                    var escapedName = (message.ServiceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                    var serviceInformation = WmiQueryWindowsService.List("Name = '" + escapedName + "'").FirstOrDefault();

                    // A process id of 0 is skipped, so a service with no running process is left
                    // alone.
                    if (serviceInformation != null && serviceInformation.ProcessId != 0)
                    {
                        var process = Process.GetProcessById(serviceInformation.ProcessId);
                        if (process != null)
                        {
                            process.Kill();
                            process.Dispose();
                        }
                    }

                });

            }
        }
    }
}
