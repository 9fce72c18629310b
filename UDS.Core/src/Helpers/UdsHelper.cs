/*
 * Shared plumbing for calls to the loyalty API. GetUdsHeaders builds the headers for each request
 * from the current settings, and CheckError turns a non-200 response into a logged exception. The
 * services call GetUdsHeaders before each request and CheckError on the response before
 * deserializing it, so a failed call throws before any local state is changed.
 */
using Jalvivex.Services.HTTP;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UDS.Core.Models;
using UDS.Core.Services;

namespace UDS.Core.Helpers
{
    internal static class UdsHelper
    {
        public static void CheckError(IHttpResponse httpResponse)
        {
            // Any status other than 200, other 2xx codes included, counts as a failure.
            if (httpResponse.StatusCode != 200)
            {
                // A case-insensitive match on errorcode in the body is read as a structured error
                // with errorCode and message; otherwise only the status code is reported.
                if (httpResponse.Response.ToLower().Contains("errorcode"))
                {
                    var error = JsonConvert.DeserializeObject<UdsError>(httpResponse.Response);
                    var errorCode = "Код ошибки: " + error.errorCode + ", сообщение: " + error.message;

                    UdsServiceManager.Log.LogError(errorCode);

                    // The thrown message repeats the logged text.
                    throw new Exception(errorCode);
                }
                else
                {
                    UdsServiceManager.Log.LogError($"Статус ответа сервера: {httpResponse.StatusCode}");
                    throw new Exception($"Статус ответа сервера: {httpResponse.StatusCode}");
                }
            }
            else
            {
                UdsServiceManager.Log.LogInfo($"Статус ответа: {httpResponse.StatusCode}");
            }
        }
        public static IDictionary<string, string> GetUdsHeaders()
        {
            // Checked before anything is sent. The check reads the live settings, so a token saved
            // later applies from the next call.
            if (string.IsNullOrWhiteSpace(UdsServiceManager.AppSettings.Settings.Token))
            {
                UdsServiceManager.Log.LogWarn("Token не задан!!!");
                throw new ArgumentNullException("Token", "Токен не может быть пустым!");
            }

            // Each call gets a new request id and a UTC timestamp to whole seconds with a literal
            // Z, formatted with the invariant culture so local settings cannot change it.
            var reqId = Guid.NewGuid().ToString();
            var timestamp = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
            UdsServiceManager.Log.LogInfo("X-Origin-Request-Id: " + reqId +", X-Timestamp: "+ timestamp);

            var headers = new Dictionary<string, string>
            {
                ["Accept"] = "application/json",
                ["X-Origin-Request-Id"] = reqId,
                ["X-Timestamp"] = timestamp,
                ["Authorization"] = HTTPService.GetBasicAuthHeader(UdsServiceManager.AppSettings.Settings.CompanyId, UdsServiceManager.AppSettings.Settings.Token)
            };

            return headers;
        }
    }
}
