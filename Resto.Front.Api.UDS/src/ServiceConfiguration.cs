/*
 * Builds one Ninject kernel in the static constructor and hands out resolved objects through
 * GetService. IConfiguration is bound to a factory that reads the application settings and falls
 * back to a default Configuration when they cannot be read. The payment processor interface is
 * bound to UdsPaymentProcessor, with a new instance for each request.
 */
using Ninject;
using Ninject.Syntax;
using System.Diagnostics.CodeAnalysis;

namespace Resto.Front.Api.UDS
{
    /// <summary>
    /// Инициализация DI-контейнера
    /// </summary>
    internal static class ServiceConfiguration
    {
        private static readonly IKernel _container;

        static ServiceConfiguration()
        {
            _container = new StandardKernel();

            // ToMethod with no scope is transient, so GetSettings runs again and rereads the
            // settings on every resolution.
            _container.Bind<IConfiguration>().ToMethod(ctx => GetSettings());

            _container.Bind<IPaymentProcessor>().To<UdsPaymentProcessor>().InTransientScope();
        }

        public static T GetService<T>() where T: class => _container?.Get<T>();

        #region Конфигурация пакета

        /// <summary>
        /// Загрузка конфигурации пакета
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Стили именования", Justification = "Учтено в PluginSettings")]
        private static IConfiguration GetSettings()
        {
            try
            {
                return new Configuration
                {
                    AutoAccrual = Properties.Settings.Default.AutoAccrual,
                    SendReceiptToEmail = Properties.Settings.Default.SendReceiptToEmail
                };
            }
            catch
            {
                //Если настройки не читаются то инициализация дефолтными значениями
                return new Configuration();
            }
        }

        #endregion
    }
}
