using System.Diagnostics.CodeAnalysis;

namespace Resto.Front.Api.UDS
{
    /// <summary>
    /// Flags read from application settings by ServiceConfiguration.GetSettings; both default to
    /// false when settings cannot be read.
    /// </summary>
    public class Configuration : IConfiguration
    {
        #region Конфигурация пакета

        /// <summary>
        /// Конфигурационный параметр "Автоматическое начисление"
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Стили именования", Justification = "Общая конфигурация пакета")]
        public bool AutoAccrual { get; set; }

        /// <summary>
        /// Конфигурационный параметр "Отправлять получатежный чек на email клиента"
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Стили именования", Justification = "Общая конфигурация пакета")]
        public bool SendReceiptToEmail { get; set; }

        #endregion
    }
}
