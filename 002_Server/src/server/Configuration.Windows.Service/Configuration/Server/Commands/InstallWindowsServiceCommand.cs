/*
 * Installs or updates a Windows service for an executable, then starts it and returns an error
 * code from the service helper. The command line is the executable's full path followed by the
 * given parameters. A new service is created with that command line, while an existing service is
 * stopped and modified only when its registry ImagePath differs. The work runs inside Task.Run.
 */
using Renlaza.Configuration.Infraestructure;
using MediatR;
using Microsoft.Win32;
using System;
using System.IO;
using System.ServiceProcess;
using System.Threading.Tasks;
using Renlaza.Multitenant.Exceptions;

namespace Renlaza.Configuration.Server.Commands
{
    public static class InstallWindowsServiceCommand
    {
        public class Request : IRequest<int>
        {
            public string DisplayName { get; set; }

            public string FileName { get; set; }

            public string Parameters { get; set; }

            public string Path { get; set; }

            public string ServiceName { get; set; }
        }

        public class Handler : IAsyncRequestHandler<Request, int>
        {
            public Handler()
            {
            }

            public async Task<int> Handle(Request message)
            {
                //Install service

                var errorCode = 0;
                // The result comes out of the Task.Run lambda through the captured local.
                await Task.Run(() =>
                {
                    errorCode = InstallService(message);
                });
                return errorCode;
            }

            private int InstallService(Request message)
            {
                int errorCode = 0;
                string filePath = System.IO.Path.Combine(message.Path, message.FileName);


                if (File.Exists(filePath))
                {
                    // Path "C:\svc", FileName "agent.exe" and Parameters "-p 1" give
                    // "C:\svc\agent.exe -p 1", which is the value compared with ImagePath below.
                    var clientApplication = $"{filePath} {message.Parameters}";

                    using (ServiceController service = ServiceControllerExt.GetService(message.ServiceName))
                    {
                        if (service == null)
                        {
                            errorCode = ServiceControllerExt.Create(message.ServiceName, clientApplication, message.DisplayName);
                        }
                        else
                        {
                            string serviceKeyPath = $@"SYSTEM\CurrentControlSet\Services\{message.ServiceName}";
                            string imagePath = null;


                            using (var serviceKey = Registry.LocalMachine.OpenSubKey(serviceKeyPath))
                            {
                                // A missing key or value leaves imagePath null, which compares
                                // unequal, so the service is then modified.
                                imagePath = serviceKey?.GetValue("ImagePath")?.ToString();
                            }

                            // The comparison ignores case; when the paths match nothing is changed
                            // and errorCode stays 0.
                            if (string.Compare(clientApplication, imagePath, true) != 0)
                            {
                                service.StopAndWait();

                                errorCode = ServiceControllerExt.Modify(message.ServiceName, clientApplication, message.DisplayName);
                            }
                        }
                    }

                    // Besides 0, code 1073 also leads to a start, so an existing unchanged service
                    // is started as well.
                    if ((errorCode == 0) || (errorCode == 1073))
                    {
                        using (ServiceController service = new ServiceController(message.ServiceName))
                        {
                            service.StartAndWait();
                        }
                    }
                }
                else
                {

                    // A missing executable throws before any service is touched, and the attempted
                    // path is stored in the exception data.
                    throw new MultitenantWindowsServicesException(WindowsServicesExceptionCode.MissingExecutable)
                    {
                        Data = { { "Path", filePath } }
                    };

                }

                return errorCode;
            }
        }
    }
}
