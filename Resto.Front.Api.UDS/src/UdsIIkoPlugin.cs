/*
 * Plugin entry point. The constructor routes the UDS library's logging into the front log,
 * resolves the payment processor and registers it as a payment system. It then subscribes an order
 * watcher and adds a settings menu button, collecting every returned handle in one composite so
 * that Dispose releases them together. When an order is deleted, its stored transaction record is
 * dropped and an uncompleted receipt for it is removed. The settings window opens on its own STA
 * thread.
 */
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using UDS.Core.Interfaces;
using UDS.Core.Services;
using UDS.Core.UI.Services;

namespace Resto.Front.Api.UDS
{
    [PluginLicenseModuleId(21016318)]
    public class UdsIIkoPlugin : IFrontPlugin
    {
        #region Поля и свойства для работы с потоком и асинхронным выполнением

        /// <summary>
        /// Список действий для отмены подписки
        /// </summary>
        readonly CompositeDisposable subscriptions;

        #endregion

        #region Конструктор 

        public UdsIIkoPlugin()
        {
            //Настройка журналирования пакета UDS
            UdsServiceManager.Log.LogEventError = LogError;
            UdsServiceManager.Log.LogEventInfo = LogInfo;
            UdsServiceManager.Log.LogEventWarn = LogWarn;
            // The library's own logging setting decides IsOwnLog; when it is on, the library also
            // writes a UDS.log file in the configured log folder.
            UdsServiceManager.Log.IsOwnLog = UdsServiceManager.AppSettings.Settings.IsLogging;
            if (UdsServiceManager.Log.IsOwnLog)
            {
                Jalvivex.Log.LogService.Init(System.IO.Path.Combine(UdsServiceManager.AppSettings.Settings.LogFolder, "UDS.log"));
            }

            var version = GetVersion();

            PluginContext.Log.Info("UDS plugin v" + version + " init...");

            subscriptions = new CompositeDisposable();

            // This is resolved outside the try and added first, so it is disposed on Dispose even
            // if the registration below fails.
            var paymentProcessor = ServiceConfiguration.GetService<UdsPaymentProcessor>();

            subscriptions.Add(paymentProcessor);

            // Failures from here on are only logged. Handles added before the failure stay in
            // subscriptions and are still released on Dispose, but the later steps are skipped.
            try
            {
                //==== регистрируем платежное средства
                subscriptions.Add(PluginContext.Operations.RegisterPaymentSystem(paymentProcessor, false));

                var orderWatcher = new OrderWatcher();
                orderWatcher.OnOrderDeleted += OnOrderDeleted;
                // The handler is attached before subscribing, so a deletion pushed right after
                // subscription is not missed.
                subscriptions.Add(PluginContext.Notifications.OrderChanged.Subscribe(orderWatcher));
                subscriptions.Add(orderWatcher);

                PluginContext.Log.Info("UDS payment processor register ok");

                subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu("UDS: настройки", ShowConfigEditor));

                PluginContext.Log.Info("UDS plugin init ok");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message);
            }
        }

        #endregion

        #region Удаление заказа

        /// <summary>
        /// Drops the deleted order's pre-bill transaction info and its receipt when not completed.
        /// </summary>
        private static void OnOrderDeleted(object sender, IOrder order)
        {
            UDSHelper.DeleteTransactionInfo(order.Id);
            // Result and Wait make the lookup and removal synchronous, so the handler returns only
            // after both finish; completed receipts are left in place.
            var receipt = UdsServiceManager.Receipts.GetReceiptByOrderId(order.Id.ToString()).Result;
            if (receipt != null && !receipt.IsCompleted)
            {
                UdsServiceManager.Receipts.Remove(receipt).Wait();
            }
        }

        #endregion

        #region Обработка меню редактирования

        /// <summary>
        /// Вызывает форму редактирования настроек UDS
        /// </summary>
        /// <param name="action">Объект <see cref="IViewManager"/> и принтер чеков</param>
        private void ShowConfigEditor((IViewManager viewManager, IReceiptPrinter receiptPrinter) action)
        {
            var viewManager = action.viewManager;

            try
            {
                viewManager.ChangeProgressBarMessage("Инициализация настроек UDS...");

                // The settings window needs an STA thread; ShowSettings runs there up to its first
                // real await, and the rest, with any error, is awaited here after Join.
                Task settings = null;
                Thread thread = new Thread(() =>
                {
                    settings = UdsViewService.ShowSettings(true);
                });

                // The apartment state must be set before Start, because the thread cannot change
                // it once running.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
                // GetResult rethrows the task's own exception rather than an AggregateException,
                // so the catch logs the original message.
                settings.GetAwaiter().GetResult();
                
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("[ShowConfigEditor]: " + ex.Message);
            }
        }

        #endregion

        #region Операции с плодключаемым пакетом 

        /// <summary>
        /// Возвращает версию плагина
        /// </summary>
        public static string GetVersion()
        {
            var version = typeof(UdsIIkoPlugin).Assembly.GetName().Version;
            //Номер сборки не показываем пользователю
            return $"{version.Major}.{version.Minor}.{version.Build}";
        }

        #endregion

        #region Журналирование

        /// <summary>
        /// These three callbacks prefix library messages with [UDS Game] so that they stand apart
        /// in the shared front log.
        /// </summary>
        private static void LogInfo(string text)
        {
            PluginContext.Log.Info("[UDS Game] " + text);
        }

        private static void LogError(string text)
        {
            PluginContext.Log.Error("[UDS Game] " + text);
        }

        private static void LogWarn(string text)
        {
            PluginContext.Log.Warn("[UDS Game] " + text);
        }

        #endregion

        public void Dispose()
        {
            PluginContext.Log.Warn("UDS plugin Dispose...");

            // Disposing the composite releases every handle the constructor added: the processor,
            // the payment-system registration, the order subscription, the watcher and the menu
            // button.
            subscriptions?.Dispose();

            PluginContext.Log.Info("UDS plugin dispose ok");
        }
    }
}
