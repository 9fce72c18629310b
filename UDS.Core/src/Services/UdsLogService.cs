/*
 * Process-wide logger reached through UdsServiceManager.Log. Each level writes to the shared
 * LogService when IsOwnLog is set and also raises its own callback, so a host can receive messages
 * without the internal log.
 */
using Jalvivex.Infrastructure.Singleton;
using UDS.Core.Interfaces;

namespace UDS.Core.Services
{
    internal class UdsLogService : Singleton<UdsLogService>,
            IUdsLogService
    {
        public bool IsOwnLog { get; set; }
        public LogEvent LogEventInfo { get; set; }
        public LogEvent LogEventError { get; set; }
        public LogEvent LogEventWarn { get; set; }

        public void LogInfo(string text)
        {
            if (this.IsOwnLog)
            {
                Jalvivex.Log.LogService.Info(text);
            }
            // Each callback is optional. With IsOwnLog false and no callback set, a message goes
            // nowhere.
            this.LogEventInfo?.Invoke(text);
        }

        public void LogWarn(string text)
        {
            if (this.IsOwnLog)
            {
                Jalvivex.Log.LogService.Warn(text);
            }
            this.LogEventWarn?.Invoke(text);
        }
        public void LogError(string text)
        {
            if (this.IsOwnLog)
            {
                Jalvivex.Log.LogService.Error(text);
            }
            this.LogEventError?.Invoke(text);
        }
    }

}
