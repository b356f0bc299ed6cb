using System;
using log4net;
using Renlaza.Common.Exceptions;

namespace Renlaza.Common.Util
{
    /// <summary>
    /// Bitácora de la aplicación (log4net).
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Every entry goes through the logger named after this class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(Logger));

        /// <summary>
        /// Instancia única.
        /// </summary>
        public static Logger Instance { get; } = new Logger();

        /// <summary>
        /// Registra un mensaje informativo.
        /// </summary>
        public static void Message(string message)
        {
            // Static, unlike Error, so it can be called without Instance.
            Log.Info(message);
        }

        /// <summary>
        /// Registra un mensaje de error.
        /// </summary>
        public void Error(string message)
        {
            Log.Error(message);
        }

        /// <summary>
        /// Maneja una excepción con la política indicada.
        /// </summary>
        /// <param name="exception">Excepción</param>
        /// <param name="policy">Política</param>
        /// <param name="logOnly">Solo registrar, no relanzar</param>
        public void HandleException(Exception exception, ExceptionHandler.PolicyName policy, bool logOnly)
        {
            // The cast maps by numeric value, so PolicyName and PolicyType must keep matching
            // values.
            ExceptionHandler.HandleException(exception, (PolicyType)policy, logOnly);
        }
    }
}
