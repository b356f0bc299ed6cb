using System;
using System.ServiceProcess;

namespace Renlaza.Configuration.Infraestructure
{
    /// <summary>
    /// Operaciones sobre los servicios windows del servidor: alta, modificación y baja en el administrador de
    /// servicios, y arranque, pausa y parada esperando a que el servicio llegue al estado pedido
    /// </summary>
    public static class ServiceControllerExt
    {
        /// <summary>
        /// Tiempo máximo de espera para que un servicio cambie de estado
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Obtiene el servicio por su nombre, o null si no está instalado
        /// </summary>
        public static ServiceController GetService(string serviceName)
        {
            // Only the first case-insensitive match is kept. Every other controller, including a
            // later duplicate, is disposed here. The caller must dispose the result.
            ServiceController result = null;

            foreach (var service in ServiceController.GetServices())
            {
                if (result == null && string.Equals(service.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase))
                    result = service;
                else
                    service.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Instala un servicio con la línea de comandos indicada. Devuelve 0 si se instaló, o el código de error
        /// de windows (1073 si ya existe)
        /// </summary>
        public static int Create(string serviceName, string commandLine, string displayName)
        {
            // ServiceManager takes the display name before the command line, the reverse of this
            // method's parameters.
            return ServiceManager.CreateService(serviceName, displayName, commandLine);
        }

        /// <summary>
        /// Cambia la línea de comandos y el nombre visible de un servicio. Devuelve 0 si se modificó, o el código
        /// de error de windows (1060 si no existe)
        /// </summary>
        public static int Modify(string serviceName, string commandLine, string displayName)
        {
            // Same argument order as in Create: display name, then command line.
            return ServiceManager.ChangeServiceConfig(serviceName, displayName, commandLine);
        }

        /// <summary>
        /// Desinstala un servicio. Devuelve 0 si se eliminó, o el código de error de windows (1060 si no existe)
        /// </summary>
        public static int Delete(string serviceName)
        {
            return ServiceManager.DeleteService(serviceName);
        }

        /// <summary>
        /// Arranca el servicio (o lo reanuda si está en pausa) y espera a que esté en ejecución
        /// </summary>
        public static void StartAndWait(this ServiceController service)
        {
            // ServiceController caches Status. Without Refresh, the switch could act on a stale
            // state.
            service.Refresh();

            switch (service.Status)
            {
                case ServiceControllerStatus.Running:
                    return;

                // A paused service is already started, so it is resumed rather than started.
                case ServiceControllerStatus.Paused:
                    service.Continue();
                    break;

                // A pause in progress must reach Paused before Continue is accepted.
                case ServiceControllerStatus.PausePending:
                    service.WaitForStatus(ServiceControllerStatus.Paused, Timeout);
                    service.Continue();
                    break;

                // A stopping service must reach Stopped before it can start again.
                case ServiceControllerStatus.StopPending:
                    service.WaitForStatus(ServiceControllerStatus.Stopped, Timeout);
                    service.Start();
                    break;

                case ServiceControllerStatus.Stopped:
                    service.Start();
                    break;
            }

            // StartPending and ContinuePending need no command and reach only this wait.
            // WaitForStatus throws System.ServiceProcess.TimeoutException after 30 seconds.
            service.WaitForStatus(ServiceControllerStatus.Running, Timeout);
        }

        /// <summary>
        /// Detiene el servicio, si no lo está, y espera a que esté detenido
        /// </summary>
        public static void StopAndWait(this ServiceController service)
        {
            service.Refresh();

            switch (service.Status)
            {
                case ServiceControllerStatus.Stopped:
                    return;

                // A stop already in progress only needs the final wait.
                case ServiceControllerStatus.StopPending:
                    break;

                // A starting service does not take Stop yet, so it must reach Running first.
                case ServiceControllerStatus.StartPending:
                    service.WaitForStatus(ServiceControllerStatus.Running, Timeout);
                    service.Stop();
                    break;

                // Running, Paused and pause or continue in progress get Stop directly.
                default:
                    service.Stop();
                    break;
            }

            service.WaitForStatus(ServiceControllerStatus.Stopped, Timeout);
        }

        /// <summary>
        /// Pone en pausa el servicio, si no lo está, y espera a que esté en pausa
        /// </summary>
        public static void PauseAndWait(this ServiceController service)
        {
            service.Refresh();

            switch (service.Status)
            {
                case ServiceControllerStatus.Paused:
                    return;

                case ServiceControllerStatus.PausePending:
                    break;

                // Pause is accepted only from Running, so a service that is starting or resuming
                // is waited for first.
                case ServiceControllerStatus.StartPending:
                case ServiceControllerStatus.ContinuePending:
                    service.WaitForStatus(ServiceControllerStatus.Running, Timeout);
                    service.Pause();
                    break;

                default:
                    service.Pause();
                    break;
            }

            service.WaitForStatus(ServiceControllerStatus.Paused, Timeout);
        }
    }
}
