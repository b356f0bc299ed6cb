/*
 * Adapts ILoggerService to the shared Renlaza logger. Debug and information messages are dropped,
 * error messages are written, and exceptions go to the Business exception policy.
 */
using Renlaza.ADBT.Services;
using System;

namespace Renlaza.MultiTenant.Infraestructure
{
    public class MultitenantLogger : ILoggerService
    {
        public void Debug(string message)
        {
            //No debug messages on tasks
        }

        public void Error(string message)
        {
            Renlaza.Common.Util.Logger.Instance.Error(message);
        }

        public void Error(string message, Exception exception)
        {
            // The message is written before the exception is handled, so the context text is
            // recorded even when the handler call is the last thing done.
            Renlaza.Common.Util.Logger.Instance.Error(message);
            Renlaza.Common.Util.Logger.Instance.HandleException(exception, Renlaza.Common.Exceptions.ExceptionHandler.PolicyName.Business, true);
        }

        public void Error(Exception exception)
        {
            Renlaza.Common.Util.Logger.Instance.HandleException(exception, Renlaza.Common.Exceptions.ExceptionHandler.PolicyName.Business, true);
        }

        public void Information(string message)
        {
            //No info log messages on tasks
        }
    }
}
