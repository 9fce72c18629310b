using System.Configuration;

namespace Resto.Front.Api.UDS.Properties
{
    /// <summary>
    /// The plug-in's application settings: points are accrued automatically, receipts are not sent
    /// by e-mail.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool AutoAccrual
        {
            get => (bool)this[nameof(AutoAccrual)];
            set => this[nameof(AutoAccrual)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SendReceiptToEmail
        {
            get => (bool)this[nameof(SendReceiptToEmail)];
            set => this[nameof(SendReceiptToEmail)] = value;
        }
    }
}
