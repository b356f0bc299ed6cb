/*
 * Registers the local machine as a server. It finds or creates the server record, fills it with
 * hardware and operating system details read through WMI, saves it, hands the IIS sites to
 * SetWebRoleCommand, and stores the id and name through the configuration service.
 * GetServerRegisterCommand later reads back that stored id. The steps keep a fixed order because
 * the web role and the stored register both use server.Id as it stands after the save.
 */
using Renlaza.Common.Exceptions;
using Renlaza.Common.Extensions;
using Renlaza.Configuration.Server.Services;
using Renlaza.Multitenant.Server;
using Renlaza.Multitenant.Server.Commands;
using Renlaza.Multitenant.Server.Repositories;
using log4net;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace Renlaza.Configuration.Server.Commands
{
    public static class RegisterServerCommand
    {
        public class Request : IRequest<int>
        {        
            public int? Id { get; set; }

            public string Name { get; set; }

            public string ServiceHostName { get; set; }
        }

        public class Handler : IAsyncRequestHandler<Request, int>
        {
            private readonly IMediator Mediator;

            private readonly IServerConfigurationService ServerConfigurationService;

            private readonly IServerRepository ServerRepository;

            public Handler(IMediator mediator, IServerRepository serverRepository, IServerConfigurationService serverConfigurationService)
            {
                this.Mediator = mediator;
                this.ServerRepository = serverRepository;
                this.ServerConfigurationService = serverConfigurationService;
            }

            public async Task<int> Handle(Request message)
            {
                int response = 0;

                try
                {
                    // An explicit Id takes precedence; with no Id the record is looked up by Name,
                    // so registering again under the same name updates the record found.
                    var server = message.Id.HasValue ? await ServerRepository.Get(message.Id.Value) : await ServerRepository.Get(message.Name);

                    // When nothing is found a new ServerInfo is used, and the Id check below
                    // decides between Create and Update.
                    if (server == null)
                        server = new ServerInfo();

                    server.Name = message.Name;

                    server.UrlAgent = message.ServiceHostName;

                    GetComputerSystem(server);

                    GetOperatingSystem(server);

                    // Id 0 marks a record not yet stored; any other id is updated in place.
                    if (server.Id == 0)
                    {
                        await ServerRepository.Create(server);
                    }
                    else
                    {
                        await ServerRepository.Update(server);
                    }

                    GetLogicalDisks();

                    // Runs after the save so SetWebRoleCommand receives the id the record has at
                    // this point.
                    await ConfigureWebRole(server.Id);

                    //Guarda el servidor en la configuración
                    await ServerConfigurationService.SetRegister(new ServerConfigurationInfo { ServerId = server.Id, ServerName = server.Name});

                    response = server.Id;
                }
                catch (Exception exception)
                {
                    // If CommandExceptionHandler.Handle returns rather than throws, the caller
                    // gets 0.
                    CommandExceptionHandler.Handle(message, exception);
                }

                return response;
            }


            /// <summary>
            /// Builds one SiteRequestInfo per IIS site and sends them all in a single
            /// SetWebRoleCommand for the given server.
            /// </summary>
            private async Task ConfigureWebRole(int serverId)
            {
                using (var issAdmin = new Microsoft.Web.Administration.ServerManager())
                {
                    // IsDefault is a case-sensitive substring test, so a site named "Default Web
                    // Site" is flagged and one named "default" is not.
                    var sitesRequests = issAdmin.Sites.Select(x => new SetWebRoleCommand.SiteRequestInfo
                    {
                        IsDefault = x.Name.Contains("Default"),
                        SiteName = x.Name,
                        DefaultPoolName = x.ApplicationDefaults.ApplicationPoolName

                    }).ToList();

                    await Mediator.Send(new SetWebRoleCommand.Request { ServerId = serverId, WebSites = sitesRequests });
                }
            }

            /// <summary>
            /// Obtiene la informacion de hardware del server
            /// </summary>
            private void GetComputerSystem(ServerInfo server)
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    new ObjectQuery(
                        "SELECT TotalPhysicalMemory, NumberOfLogicalProcessors, NumberOfProcessors FROM Win32_ComputerSystem")))
                {
                    using (ManagementObjectCollection queryCollection = searcher.Get())
                    {
                        // Only the first row is read; if the query returns none, the memory and
                        // processor fields keep their previous values.
                        var queryObj = queryCollection.OfType<ManagementObject>().FirstOrDefault();

                        if (queryObj != null)
                        {
                            // WMI reports these values as unsigned integers; they are cast to the
                            // signed long and int? the fields take.
                            server.MemTotal = (long)queryObj.Property<ulong>("TotalPhysicalMemory");
                            server.LogicalProcessors = (int?)queryObj.Property<uint>("NumberOfLogicalProcessors");
                            server.PhysicalProcessors = (int?)queryObj.Property<uint>("NumberOfProcessors");
                        }
                    }
                }
            }

            /// <summary>
            /// Obtiene el estado de los discos del server
            /// </summary>
            private List<ServerDetailDiskInfo> GetLogicalDisks()
            {
                // Each row that the DriveType filter lets through becomes one entry holding its
                // caption, its free space in bytes and its size in bytes.
                var queryList = new List<ServerDetailDiskInfo>();
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                  new ObjectQuery(
                      "SELECT Caption, FreeSpace, Size FROM Win32_LogicalDisk WHERE DriveType=3")))
                {
                    using (ManagementObjectCollection queryCollection = searcher.Get())
                    {
                        foreach (var queryObj in queryCollection.OfType<ManagementObject>())
                        {
                            queryList.Add(new ServerDetailDiskInfo
                            {
                                Name = queryObj.Property<string>("Caption"),
                                Free = (long)queryObj.Property<UInt64>("FreeSpace"),
                                Total = (long)queryObj.Property<UInt64>("Size"),
                            });
                        }
                    }
                }
                return queryList;
            }

            /// <summary>
            /// Obtiene informacion del sistema operativo
            /// </summary>
            private void GetOperatingSystem(ServerInfo server)
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    new ObjectQuery(
                        "SELECT Caption, OSArchitecture, CSDVersion FROM Win32_OperatingSystem")))
                {
                    using (ManagementObjectCollection queryCollection = searcher.Get())
                    {
                        // Again only the first row counts; with no row the operating system fields
                        // are left as they were.
                        var queryObj = queryCollection.OfType<ManagementObject>().FirstOrDefault();
                        if (queryObj != null)
                        {
                            server.OsName = queryObj.Property<string>("Caption");
                            server.OsArchitecture = queryObj.Property<string>("OSArchitecture");
                            server.OsServicePack = queryObj.Property<string>("CSDVersion");
                        }
                    }
                }
            }

        }
    }
}
