using System;
using System.Runtime.ExceptionServices;
using log4net;

namespace Renlaza.Common.Exceptions
{
    /// <summary>
    /// Políticas de manejo de excepciones.
    /// </summary>
    public enum PolicyType
    {
        Default = 0,
        Type1 = 1,
        Business = 2,
        Presentation = 3,
        WebService = 4,
        ThrowNew = 5
    }

    /// <summary>
    /// Manejo centralizado de excepciones: registra la excepción y la relanza según la política.
    /// </summary>
    public static class ExceptionHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ExceptionHandler));

        /// <summary>
        /// Nombres de las políticas de manejo de excepciones.
        /// </summary>
        public enum PolicyName
        {
            Default = PolicyType.Default,
            Business = PolicyType.Business,
            Presentation = PolicyType.Presentation,
            WebService = PolicyType.WebService
        }

        /// <summary>
        /// Registra la excepción y la relanza; con <see cref="PolicyType.ThrowNew"/> la envuelve en una <see cref="GeneralException"/>.
        /// </summary>
        /// <param name="exception">Excepción a manejar</param>
        /// <param name="policy">Política a aplicar</param>
        /// <param name="logOnly">Solo registra, no relanza (fin de un proceso o de una petición)</param>
        public static void HandleException(Exception exception, PolicyType policy = PolicyType.Default, bool logOnly = false)
        {
            if (exception == null)
            {
                return;
            }

            Log.Error($"[{policy}] {exception.Message}", exception);

            if (logOnly)
            {
                return;
            }

            if (policy == PolicyType.ThrowNew && !(exception is GeneralException))
            {
                throw new GeneralException(exception.Message, exception);
            }

            ExceptionDispatchInfo.Capture(exception).Throw();
        }
    }

    /// <summary>
    /// Manejo de excepciones de los comandos y consultas: registra la petición que falló y relanza.
    /// </summary>
    public static class CommandExceptionHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CommandExceptionHandler));

        /// <summary>
        /// Registra la excepción junto con el tipo de petición y la relanza.
        /// </summary>
        /// <param name="message">Petición que se procesaba</param>
        /// <param name="exception">Excepción</param>
        public static void Handle(object message, Exception exception)
        {
            Log.Error($"{message?.GetType().FullName}: {exception.Message}", exception);
            ExceptionDispatchInfo.Capture(exception).Throw();
        }
    }

    /// <summary>
    /// Excepción general de negocio identificada por un código.
    /// </summary>
    [Serializable]
    public class GeneralException : Exception
    {
        public GeneralException(string code) : base(code)
        {
            Code = code;
        }

        public GeneralException(string message, Exception innerException) : base(message, innerException)
        {
            Code = message;
        }

        /// <summary>
        /// Código del error.
        /// </summary>
        public string Code { get; }
    }
}
