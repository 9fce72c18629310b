/*
 * Authenticates the plugin with a fixed PIN through the operation service and returns the
 * resulting credentials. A failed authentication is logged as a warning before the exception is
 * rethrown.
 */
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using System;

namespace Resto.Front.Api.UDS
{
    internal static class OperationServiceExtensions
    {
        #region Авторизация плагина
        private const string Pin = "PLUGIN_USER_PIN";
        public static ICredentials GetCredentials(this IOperationService operationService)
        {
            if (operationService == null)
            {
                throw new ArgumentNullException(nameof(operationService));
            }

            try
            {
                return operationService.AuthenticateByPin(Pin);
            }
            catch (AuthenticationException)
            {
                PluginContext.Log.Warn("Cannot authenticate. Check pin for plugin user.");

                // A bare rethrow keeps the original exception and stack trace, so callers still
                // see the failure; the log line only adds a hint.
                throw;
            }
        }
        #endregion
    }
}
