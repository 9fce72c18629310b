using Newtonsoft.Json;
using System.Threading.Tasks;
using UDS.Core.DTO;
using UDS.Core.Services;
using UDS.Core.UI.Views;

namespace UDS.Core.UI.Services
{
    public static class UdsViewService
    {
        /// <summary>
        /// Shows the settings window over a copy of the current settings: applying saves the copy,
        /// cancelling saves nothing. A modal window closes before the first await, so the calling
        /// thread may end there.
        /// </summary>
        public static async Task ShowSettings(bool isModal)
        {
            var settings = JsonConvert.DeserializeObject<UdsAppSettings>(JsonConvert.SerializeObject(UdsServiceManager.AppSettings.Settings));
            var window = new UdsSettingsWindow(settings);
            if (!isModal)
            {
                window.Closed += async (s, e) => { if (window.IsApplied) await UdsServiceManager.AppSettings.SaveSettings(settings); };
                window.Show();
                return;
            }
            window.ShowDialog();
            if (window.IsApplied)
            {
                await UdsServiceManager.AppSettings.SaveSettings(settings);
            }
        }
    }
}
