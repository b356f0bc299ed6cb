using Renlaza.Common.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Renlaza.Configuration.Infraestructure
{
    /// <summary>
    /// Consulta los servicios windows del servidor mediante WMI
    /// </summary>
    public static class WmiQueryWindowsService
    {
        /// <summary>
        /// Obtiene los servicios que cumplen el filtro WQL indicado (por ejemplo "Name = 'servicio'"); sin filtro
        /// devuelve todos
        /// </summary>
        public static List<WindowsServiceInfo> List(string filter)
        {
            // Only ProcessId is selected, so it is the only property the results can carry.
            var query = "SELECT ProcessId FROM Win32_Service";

            if (!string.IsNullOrWhiteSpace(filter))
                query += " WHERE " + filter;

            using (var searcher = new ManagementObjectSearcher(new ObjectQuery(query)))
            {
                using (var queryCollection = searcher.Get())
                {
                    // WMI gives ProcessId as uint32, cast here to int. A null value reads as 0.
                    return queryCollection.OfType<ManagementObject>().Select(queryObj => new WindowsServiceInfo
                    {
                        ProcessId = (int)queryObj.Property<uint>("ProcessId")
                    }).ToList();
                }
            }
        }
    }
}
