namespace Renlaza.Multitenant.Server
{
    /// <summary>
    /// Define los estados del servicio windows.
    /// </summary>
    public enum WindowsServiceStatusCode
    {
        /// <summary>
        /// Zero is the default value; 1 to 7 match ServiceControllerStatus.
        /// </summary>
        Unknown = 0,

        Stopped = 1,

        StartPending = 2,

        StopPending = 3,

        Running = 4,

        ContinuePending = 5,

        PausePending = 6,

        Paused = 7,
    }
}
