/*
 * Links a front payment type to a UDS loyalty service through UdsServiceManager. It identifies a
 * customer by code or phone, asks the service for a discount, and stores a receipt keyed by order
 * id. Points are spent at payment time and refunded on cancel, return or storno. The constructor
 * subscribes to front notifications and keeps them in one CompositeDisposable, which Dispose
 * releases. The payment flow expects CollectData to save the receipt first; OnPaymentAdded then
 * reads it to bound the payment item sum, and Pay sends the spend operation. Service calls are
 * blocked on synchronously with Result or Wait.
 */
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Xml.Linq;
using UDS.Core.DTO;
using UDS.Core.Interfaces;
using UDS.Core.Services;
using UDSGame.IIKO.UI;

namespace Resto.Front.Api.UDS
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public sealed partial class UdsPaymentProcessor : MarshalByRefObject, IPaymentProcessor, IDisposable
    {

        /// <summary>
        /// Holds the subscription made for each front notification in the constructor, so one
        /// Dispose call detaches all handlers together.
        /// </summary>
        private readonly CompositeDisposable subscriptions;

        /// <summary>
        /// Set once in the constructor, where a null value throws; only SendReceiptToEmail is read
        /// from it.
        /// </summary>
        private readonly IConfiguration _cfg;
        private readonly bool _sendReceiptToEmail;
        /// <summary>
        /// The same value serves as both the payment system key and the display name, and is
        /// printed at the top of both slips.
        /// </summary>
        private readonly string paySystemName = "UDS";
        public string PaymentSystemKey => paySystemName;

        public string PaymentSystemName => paySystemName;

        /// <summary>
        /// Returning null gives this MarshalByRefObject an unlimited remoting lease, so the front's
        /// proxy does not expire while the plugin is loaded.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
        #region Constructor
        /// <summary>
        /// The null check on cfg runs before any subscription is made, so a failed construction
        /// leaves no handlers attached.
        /// </summary>
        public UdsPaymentProcessor(IConfiguration cfg)
        {
            _cfg = cfg ?? throw new ArgumentNullException(nameof(cfg));

            PluginContext.Log.Info("UDS payment proccessor init...");

            // Kept in subscriptions, so Dispose stops the handlers.
            subscriptions = new CompositeDisposable
            {
                PluginContext.Notifications.OrderStorned.Subscribe(
                    x => { OnOrderStorned(x); }),

                PluginContext.Notifications.CashChequePrinting.Subscribe(x => CheckOrder(x)),
                PluginContext.Notifications.BeforeOrderBill.Subscribe(x => { OnBeforeOrderBill(x); }),
                PluginContext.Notifications.BillChequePrinting.Subscribe(x => OnBillChequePrinting(x)),
                PluginContext.Notifications.NavigatingToPaymentScreen.Subscribe(action => { OnNavigatingToPaymentScreen(action); }),
                PluginContext.Notifications.PaymentScreenUpdated.Subscribe(action => { OnPaymentScreenUpdated(action); })
            };

            PluginContext.Log.Info("UDS payment proccessor init ok");
        }
        #endregion

        #region Event Handlers        
        private void OnPaymentScreenUpdated(( PaymentScreenUpdatedContext, IViewManager) action)
        {
        }
        private void OnNavigatingToPaymentScreen((IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext) action)
        {
            var sendReceiptToEmail = _cfg.SendReceiptToEmail;


        }
        /// <summary>
        /// Runs the numpad dialog and the service calls on a separate STA thread and joins it, so
        /// the notification thread blocks until the cashier is done. When a discount result was
        /// obtained, it returns a BillCheque with a UDS block before the footer. When the cashier
        /// cancels, the setting disables the step, the order is a delivery or an error occurs, it
        /// returns null.
        /// </summary>
        private BillCheque OnBillChequePrinting(Guid orderId)
        {
            // Written by the worker thread and read only after Join, which makes the write visible
            // to this thread.
            IUdsDiscountRequestResult RequestDiscountResult = null;
            var thread = new System.Threading.Thread(() => {
                try
                {
                    var order = PluginContext.Operations.GetOrderById(orderId);
                    var settings = UdsServiceManager.AppSettings.GetSettings().Result;
                    // Delivery orders are skipped, and so is the case where the bill-printing
                    // setting is false; in those cases the method returns null.
                    if (!(order is IDeliveryOrder) && settings.IikoOnBillChequePrinting != false)
                    {
                        // A blank or whitespace entry counts as a cancel: nothing is requested and
                        // the result stays null.
                        var code = UDSGame.IIKO.UI.UDSViewManager.ShowNumPadWindow();
                        if (!string.IsNullOrWhiteSpace(code))
                        {
                            UDSGame.IIKO.UI.UDSViewManager.ShowProgress("Запрос скидки", "");
                            // Entries longer than eight characters are treated as phone numbers
                            // and prefixed with "+7". For example, the 10-character entry
                            // 1234567890 is sent as "+71234567890" with ByPhone true, while a
                            // 6-character code is sent unchanged.
                            var phone = code.Length > 8;
                            RequestDiscountResult = UdsServiceManager.Customers.GetDiscount(new UdsDiscountRequest()
                            {
                                ByPhone = phone,
                                CashierId = order.Waiter?.Id.ToString(),
                                CashierName = order.Waiter?.Name,
                                DiscountCode = code.Length > 8 ? "+7" + code : code,
                                OrderId = orderId.ToString(),
                                OrderNumber = order.Number.ToString(),
                                OrderAmount = order.ResultSum
                            }, true).Result;
                            // The stored receipt starts with PointsSpent set to 0, so no points
                            // are spent until Pay sets the amount. OnPaymentAdded later uses this
                            // value as the initial payment sum.
                            if (!(order is IDeliveryOrder))
                            {
                                RequestDiscountResult.Receipt.PointsSpent = 0;
                                UdsServiceManager.Receipts.Save(RequestDiscountResult.Receipt).Wait();
                            }

                            // A null DisplayName becomes an empty string, so the message shows an
                            // empty client field.
                            var fio = (RequestDiscountResult.Customer.User.DisplayName ?? "").Trim();
                            UDSGame.IIKO.UI.UDSViewManager.CloseProgress();
                            // A phone lookup only announces point accrual. A code lookup also
                            // shows the spendable maximum, the balance and the client name.
                            if (phone)
                                UDSGame.IIKO.UI.UDSViewManager.ShowMessage($"Будет произведено начисление баллов\r\nНомер телефона: {RequestDiscountResult.Receipt.DiscountCode}", "Сообщение");
                            else
                                UDSGame.IIKO.UI.UDSViewManager.ShowMessage($"Можно списать: {RequestDiscountResult.Receipt.MaxPoints.ToString("N2")}\r\nБаланс: {RequestDiscountResult.Customer.User.Participant.Points}\r\nКлиент: {fio}", "Сообщение");
                            // Records an open transaction with a zero amount for the order.
                            // CollectData later finds this record together with the saved receipt,
                            // skips asking for the code again, and deletes the record.
                            UDSHelper.SaveTransactionInfo(new UdsTransactionInfo()
                            {
                                IsByPhone = phone,
                                IsClosed = false,
                                OrderId = orderId,
                                UdsAmount = 0,
                                UdsCode = code
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Clearing the result on any failure means no discount block is added to the
                    // bill. The message is both logged and shown to the cashier.
                    RequestDiscountResult = null;
                    string msg = UDSHelper.GetErrorMessage(ex);
                    PluginContext.Log.Error(msg);
                    UDSGame.IIKO.UI.UDSViewManager.ShowMessage(msg, "Ошибка");
                }
                finally
                {
                    // Runs on every exit path of the worker, including the exception path and the
                    // path with no code.
                    UDSGame.IIKO.UI.UDSViewManager.CloseProgress();
                }
            });
            // The apartment state must be set before Start; SetApartmentState throws once the
            // thread is running.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            thread.Join();
            BillCheque checkOrder = new BillCheque();
            if (RequestDiscountResult != null)
            {
                // The footer's last total is Receipt.TotalSum minus Receipt.MaxPoints. For
                // example, 1500 with 300 spendable prints 1200, formatted with N2 in the current
                // culture. The spendable line above it reads Customer.Purchase.MaxPoints instead.
                checkOrder.BeforeFooter = new XElement("doc",
                    new XElement("line"),
                    new XElement("center", "Скидка UDS"),
                    new XElement("line"),
                    new XElement("left", "Код Скидки " + RequestDiscountResult.Receipt.ClientCode),
                    new XElement("left", "Клиент " + RequestDiscountResult.Customer.User.DisplayName),
                    new XElement("left", "Баланс " + RequestDiscountResult.Customer.User.Participant.Points.ToString("N2")),
                    new XElement("line"),
                    new XElement("left", "Можно списать " + RequestDiscountResult.Customer.Purchase.MaxPoints.ToString("N2")),
                    new XElement("left", "Итого со списанием " + (RequestDiscountResult.Receipt.TotalSum - RequestDiscountResult.Receipt.MaxPoints).ToString("N2")),
                    new XElement("line")
                );
                return checkOrder;
            }
            else
                return null;
        }

        private void OnBeforeOrderBill((IOrder, IUser, IOperationService, IViewManager) x)
        {

        }

        /// <summary>
        /// The refund is nested without braces: the try block is the body of the IsCompleted test,
        /// which is itself the body of the null test. On a storno, only a stored and completed
        /// receipt is refunded and removed. A failure adds an error message and throws
        /// OperationCanceledException out of the notification handler.
        /// </summary>
        private void OnOrderStorned((IOrder order, Guid reasonId, IUser user) x)
        {
            var order = x.order;
            if (order == null) return;

            var receipt = UdsServiceManager.Receipts.GetReceiptByOrderId(order.Id.ToString()).Result;
            if (receipt != null)
                if (receipt.IsCompleted)
            //Откат транзакций по отмененному/удаленному чеку
            try   {UdsServiceManager.Operations.Refund(receipt).Wait();
                  // Runs only after Refund succeeded; when Refund throws, the receipt stays in
                  // storage.
                  UdsServiceManager.Receipts.Remove(receipt).Wait();
                  PluginContext.Operations.AddNotificationMessage("Отмена транзакции UDS прошла успешно!.", "UDS");
                 }
            catch(Exception ex)
                 {string msg = UDSHelper.GetErrorMessage(ex);
                  PluginContext.Operations.AddErrorMessage("Ошибка отмены транзакции UDS! " + msg, "UDS");
                  throw new OperationCanceledException("Ошибка отмены транзакции UDS! " + msg);
                }
        }
        /// <summary>
        /// Обработка TOTAL UDS при печати фискального чека
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        private CashCheque CheckOrder(Guid orderId)
        {
            // Accrual is done as a side effect of cash cheque printing; the null return adds no
            // cheque content.
            AccrualUDS(orderId);
            return null;
        }
        /// <summary>
        /// Подмена Типа оплаты UDS в iiko
        /// </summary>
        /// <param name="type"></param>
        /// <param name="orderId"></param>
        /// <param name="sum"></param>
        /// <param name="operations"></param>
        public static void SetPaymentType(IPaymentType type, Guid orderId, decimal sum, decimal minSum, decimal maxSum, IOperationService operations)
        {
            // Finds the order's payment item of the given type and changes its sum within minSum
            // to maxSum in an edit session. When the stored receipt has a percent discount, it
            // also adds a flexible-sum discount, then submits both changes in one call. When the
            // order has no item of that type, it only logs.
            PluginContext.Log.Info($"[SetPaymentType] type is {type?.Id}");
            PluginContext.Log.Info("GetOrderById...");
            // The order is read through PluginContext.Operations, while the edit session,
            // credentials and submit use the passed operations service.
            var order = PluginContext.Operations.GetOrderById(orderId);
            PluginContext.Log.Info("GetOrderById ok");
            var session = operations.CreateEditSession();
            var credentials = operations.GetCredentials();
            PluginContext.Log.Info("[SetPaymentType] GetReceiptByOrderId...");
            var receipt = UdsServiceManager.Receipts.GetReceiptByOrderId(order.Id.ToString()).Result;
            PluginContext.Log.Info($"[SetPaymentType] GetReceiptByOrderId ok {receipt?.Id}");
            // SingleOrDefault throws InvalidOperationException when two payment items share this
            // type. The exception reaches the caller, and from OnPaymentAdded it becomes a
            // PaymentActionFailedException.
            var paymentItem = order.Payments.SingleOrDefault(x => x.Type.Id == type.Id);
            PluginContext.Log.Info($"[SetPaymentType] paymentItem {paymentItem?.Id}");
            if (paymentItem != null)
            {
                PluginContext.Log.Info("[SetPaymentType] paymentItem  not null");
                // From OnPaymentAdded the bounds are 0 and the receipt's MaxPoints, with the
                // receipt's PointsSpent as the starting sum.
                session.ChangePaymentItemSum(sum, minSum, maxSum, paymentItem, order);
                if (receipt.DiscountPercent > 0)
                {
                    PluginContext.Log.Info($"Добавляем процентную скидку UDS в размере {receipt.DiscountPercent} %");
                    // The first discount type whose lower-cased name contains "uds" and that is
                    // set up as a flexible-sum discount is used.
                    var udsPromoDiscountType = operations.GetDiscountTypes().FirstOrDefault(x => x.Name.ToLower().Contains("uds") && x.DiscountByFlexibleSum);
                    if (udsPromoDiscountType == null)
                    {
                        // Throwing here happens before SubmitChanges, so the sum change made in
                        // the session above is not submitted either.
                        throw new PaymentActionFailedException("Необходимо добавить скидку UDS в back office");
                    }
                    // The amount applied is the receipt's precomputed DiscountPercentAmount; the
                    // percent itself only appears in the logs.
                    session.AddFlexibleSumDiscount(receipt.DiscountPercentAmount, udsPromoDiscountType, order);
                    PluginContext.Log.Info($"Add percent discount {receipt.DiscountPercentAmount} руб. ({receipt.DiscountPercent} %)");
                }
                operations.SubmitChanges(credentials, session);
                PluginContext.Log.Info("Changed payment type " + paymentItem.Type.Name);
            }
            else
            {
                PluginContext.Log.Info("[SetPaymentType] paymentItem  is null");
                PluginContext.Log.Info("add payment type " + type.Name);
            }
        }

        /// <summary>
        /// Only a stored receipt that is not yet completed is sent as an operation, with
        /// PointsSpent set to the paid sum. A blank cashierId keeps the receipt's existing
        /// CashierId. A completed receipt is returned unchanged, and a missing one comes back as
        /// null.
        /// </summary>
        private IUdsReceipt PurchaseUDS(decimal sum, Guid orderId, string cashierId = "")
        {
            //Формируем запрос на списание баллов в UDS
            var receipt = UdsServiceManager.Receipts.GetReceiptByOrderId(orderId.ToString()).Result;
            if (receipt != null)
            {
                if (!receipt.IsCompleted)
                {
                    receipt.PointsSpent = sum;
                    if (!string.IsNullOrWhiteSpace(cashierId)) {receipt.CashierId = cashierId;}
                    UdsServiceManager.Operations.CreateOperation(receipt).Wait();
                }
            }
            return receipt;
        }
        /// <summary>
        /// Печать slip чека
        /// </summary>
        /// <param name="printer"></param>
        /// <param name="receipt"></param>
        /// <param name="order"></param>
        private void PrintReceiptSlip(IReceiptPrinter printer, IUdsReceipt receipt, IOrder order)
        {
            // A null receipt, as PurchaseUDS returns when no receipt is stored, prints nothing.
            if (receipt != null)
            { //Печать Slip чека
                // The date is the local time at printing. A null order prints "unknown" in the
                // order fields, and the points line shows the receipt's DiscountTotalSum.
                var slip = new ReceiptSlip()
                {
                    Doc = new XElement("doc",
                        new XElement("line"),
                        new XElement("center", PaymentSystemName),
                        new XElement("line"),
                        new XElement("pair", new XAttribute("left", "Дата"), new XAttribute("right", DateTime.Now.ToString("dd.MM.yyyy HH:mm"))),
                        new XElement("pair", new XAttribute("left", "ID транзакции"), new XAttribute("right", receipt.OperationId.ToString())),
                        new XElement("pair", new XAttribute("left", "Номер заказа"), new XAttribute("right", order == null ? "unknown" : order.Number.ToString())),
                        new XElement("pair", new XAttribute("left", "Сумма заказа"), new XAttribute("right", order == null ? "unknown" : order.FullSum.ToString())),
                        new XElement("pair", new XAttribute("left", "Сумма к оплате"), new XAttribute("right", order == null ? "unknown" : order.ResultSum.ToString())),
                        new XElement("pair", new XAttribute("left", "Списано баллов"), new XAttribute("right", receipt.DiscountTotalSum.ToString()))
                    )
                };
                printer.Print(slip);
            }
        }

        /// <summary>
        /// Both callers pass only a non-null, completed receipt. The returned-points line repeats
        /// the receipt's DiscountTotalSum.
        /// </summary>
        private void PrintRefundUdsSlip(IReceiptPrinter printer, IUdsReceipt receipt, IOrder order)
        {
            var slip = new ReceiptSlip()
            {
                Doc = new XElement("doc",
                    new XElement("center", PaymentSystemName),
                    new XElement("center", "Отмена транзакции"),
                    new XElement("pair", new XAttribute("left", "ID транзакции"), new XAttribute("right", receipt.OperationId.ToString())),
                    new XElement("pair", new XAttribute("left", "Номер заказа"), new XAttribute("right", order == null ? "unknown" : order.Number.ToString())),
                    new XElement("pair", new XAttribute("left", "Сумма заказа"), new XAttribute("right", order == null ? "unknown" : order.FullSum.ToString())),
                    new XElement("pair", new XAttribute("left", "Возвращено баллов"), new XAttribute("right", receipt.DiscountTotalSum.ToString()))
                )
            };
            printer.Print(slip);
        }

        /// <summary>
        /// Loads the order and hands it to AccrualUDSByPhone. viewManager is null on the
        /// cheque-printing path.
        /// </summary>
        private void AccrualUDS(Guid orderId, IViewManager viewManager = null)
        {
            var order = PluginContext.Operations.GetOrderById(orderId);
            AccrualUDSByPhone(order, viewManager);
        }

        /// <summary>
        /// Compares each payment item's Id, not its type id, with receipt.PaymentTypeId, which
        /// OnPaymentAdded fills from paymentItem.Id. A blank PaymentTypeId always gives false.
        /// </summary>
        private bool isUDSTransactCommit(IOrder order, IUdsReceipt receipt)
        {
            foreach (IPaymentItem item in order.Payments)
            {
                if (!string.IsNullOrWhiteSpace(receipt.PaymentTypeId) && item.Id.ToString() == receipt.PaymentTypeId) 
                {
                    PluginContext.Log.Info("Order contains UDS payment type...");
                    return true;
                }
            }
            PluginContext.Log.Info("Order does not contain UDS payment type...");
            return false;
        }
        #endregion

        #region IPaymentProcessor
        
        /// <summary>
        /// Returns false on every call, so this processor never reports that it can pay silently.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            return false;
        }

        /// <summary>
        /// When a receipt with a discount code and a transaction record from bill printing both
        /// exist, the customer is not asked again: the record is deleted and the cashier is told to
        /// add the UDS payment type. Otherwise an empty order is rejected, the customer is
        /// identified, the discount is requested, and the receipt is stored.
        /// </summary>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            var order = PluginContext.Operations.GetOrderById(orderId);

            var receipt = UdsServiceManager.Receipts.GetReceiptByOrderId(order.Id.ToString()).Result;
            var udsInfo = UDSHelper.GetTransactionInfo(orderId);
            if (receipt != null && !string.IsNullOrWhiteSpace(receipt.DiscountCode) && udsInfo != null)
            {
                UDSHelper.DeleteTransactionInfo(order.Id);
                PluginContext.Log.Info("Код скидки UDS уже был введен: " + receipt.DiscountCode + ", приступаем к оплате!");
                PluginContext.Operations.AddNotificationMessage("Код скидки UDS уже был введен: " + receipt.DiscountCode + ", для списания баллов добавьте тип оплаты UDS!", paySystemName, TimeSpan.FromSeconds(20));
            }
            else
            {
                if (order.IsEmpty()) { throw new PaymentActionFailedException("Оплата пустого заказа невозможна!"); }

                var settings = new ExtendedInputDialogSettings();
                settings.EnableNumericString = true;
                settings.TabTitleNumericString = "Введите код клиента";
                settings.EnableCardSlider = true;
                settings.EnablePhone = true;
                settings.TabTitlePhone = "Введите номер телефона клиента";
                var dialogResult = viewManager.ShowExtendedInputDialog("Идентификация клиента UDS", "UDS", settings);
                bool phone = false;
                var code = string.Empty;
                // Sources are tried in this order: typed code, barcode, card Track2, then phone.
                // Only a non-blank phone result sets ByPhone.
                if (dialogResult is StringInputDialogResult stringInputDialogResult)
                {
                    PluginContext.Log.Info("is NumberInputDialogResult");
                    code = stringInputDialogResult.Result;
                }

                if (string.IsNullOrWhiteSpace(code))
                {
                    if (dialogResult is BarcodeInputDialogResult barcodeInputDialogResult)
                    {
                        code = barcodeInputDialogResult?.Barcode;
                    }

                    if (string.IsNullOrWhiteSpace(code))
                    {
                        if (dialogResult is CardInputDialogResult cardInputDialogResult)
                        {
                            code = cardInputDialogResult?.Track2;
                        }
                    }
                }
                if (string.IsNullOrWhiteSpace(code))
                {
                    if (dialogResult is PhoneInputDialogResult phoneInputDialogResult)
                    {
                        code = phoneInputDialogResult?.PhoneNumber;
                    }
                    phone = !string.IsNullOrWhiteSpace(code);
                }
                if (string.IsNullOrWhiteSpace(code))
                {
                    // A cancelled dialog or blank input aborts the payment data step with this
                    // message.
                    throw new PaymentActionFailedException("Ввод кода скидки отменен пользователем!");
                }

                viewManager.ChangeProgressBarMessage(
                    "Обработка данных UDS\r\nПожалуйста, подождите...");

                //Запрос скидки
                var fio = "";
                try
                {
                    // Unlike the bill-printing path, the code is sent as entered, with no prefix,
                    // and ByPhone comes from the dialog type.
                    var uds = UdsServiceManager.Customers.GetDiscount(new UdsDiscountRequest()
                    {
                        CashierId = order.Waiter?.Id.ToString(),
                        CashierName = order.Waiter?.Name,
                        DiscountCode = code,
                        OrderId = orderId.ToString(),
                        OrderNumber = order.Number.ToString(),
                        OrderAmount = order.ResultSum,
                        ByPhone = phone
                    }, true).Result;

                    // For delivery orders the returned receipt is not saved here. For other orders
                    // it is saved with PointsSpent reset to 0.
                    if (!(order is IDeliveryOrder))
                    {
                        uds.Receipt.PointsSpent = 0;
                        UdsServiceManager.Receipts.Save(uds.Receipt).Wait();
                    }
                    fio = $"Клиент: {uds.Customer.User.DisplayName}\r\nБаланс: {uds.Customer.User.Participant.Points}\r\nМожно списать баллов: {uds.Customer.Purchase.MaxPoints}\r\nСумма скидки: {uds.Customer.Purchase.DiscountAmount} руб. ({uds.Customer.Purchase.DiscountPercent} %)\r\nОбщая Сумма скидки: {uds.Receipt.DiscountTotalSum} руб.";
                    viewManager.ChangeProgressBarMessage(fio);
                    // Keeps the customer summary on the progress bar for about three seconds
                    // before the method continues.
                    Task.Delay(3000).Wait();
                    PluginContext.Operations.AddNotificationMessage($"Сумма процентной скидки UDS:\r\n{uds.Customer.Purchase.DiscountAmount} руб. ({uds.Customer.Purchase.DiscountPercent} %)", paySystemName, TimeSpan.FromSeconds(20));
                }
                catch (Exception ex)
                {
                    string msg = UDSHelper.GetErrorMessage(ex);
                    PluginContext.Log.Error(msg);
                    // Any failure, including service errors and null parts of the result, becomes
                    // a PaymentActionFailedException carrying the extracted message.
                    throw new PaymentActionFailedException(msg);
                }
                PluginContext.Operations.AddNotificationMessage("Данные UDS успешно сохранены\r\nМожно оплачивать заказ!\r\n" + fio, paySystemName, TimeSpan.FromSeconds(20));
            }
        }

        /// <summary>
        /// Refunds a stored, completed receipt and prints a refund slip, but unlike ReturnPayment
        /// it leaves the receipt in storage. On an error the cashier chooses: No throws and stops
        /// the cancel, Yes lets it go on, and the service must then be corrected by hand.
        /// </summary>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                if (orderId.HasValue)
                {
                    var order = PluginContext.Operations.GetOrderById(orderId.Value);
                    var receipt = UdsServiceManager.Receipts.GetReceiptByOrderId(orderId.Value.ToString()).Result;
                    if (receipt != null)
                    {
                        if (receipt.IsCompleted)
                        {
                            viewManager.ChangeProgressBarMessage(
                                    "Отмена транзакции в UDS. Пожалуйста подождите...");
                            UdsServiceManager.Operations.Refund(receipt).Wait();
                            viewManager.ChangeProgressBarMessage(
                                "Печать Slip чека...");
                            PrintRefundUdsSlip(printer, receipt, order);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("[EmergencyCancelPayment]: " + ex.Message);
                if (!viewManager.ShowYesNoPopup("UDS", "Внимание при отмене транзакции UDS возникли ошибки. В случае продолжения Вам придется сделать отмену в UDS вручную. \r\nПродолжить?"))
                { throw new PaymentActionFailedException("Операция возврата отменена пользователем!"); }
            }
        }

        /// <summary>
        /// Same path as EmergencyCancelPayment, except that the receipt is removed after a
        /// successful refund and the logged message comes from GetErrorMessage.
        /// </summary>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, 
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                if (orderId.HasValue)
                {
                    var order = PluginContext.Operations.GetOrderById(orderId.Value);
                    var receipt = UdsServiceManager.Receipts.GetReceiptByOrderId(orderId.Value.ToString()).Result;
                    if (receipt != null)
                    {
                        if (receipt.IsCompleted)
                        {
                            viewManager.ChangeProgressBarMessage(
                                    "Отмена транзакции в UDS. Пожалуйста подождите...");
                            UdsServiceManager.Operations.Refund(receipt).Wait();
                            UdsServiceManager.Receipts.Remove(receipt).Wait();
                            viewManager.ChangeProgressBarMessage(
                                "Печать Slip чека...");
                            PrintRefundUdsSlip(printer, receipt, order);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = UDSHelper.GetErrorMessage(ex);
                PluginContext.Log.Error("[ReturnPayment]: " + msg);
                if (!viewManager.ShowYesNoPopup("UDS", "Внимание при отмене транзакции UDS возникли ошибки. В случае продолжения Вам придется сделать отмену в UDS вручную. \r\nПродолжить?"))
                { throw new PaymentActionFailedException("Операция возврата отменена пользователем!"); }
            }
        }

        /// <summary>
        /// Bounds the new payment item by the stored receipt. For example, PointsSpent 0 and
        /// MaxPoints 300 give a starting sum of 0 that can be edited up to 300. The payment item id
        /// is then saved in the receipt. With no receipt it only logs a warning and the payment
        /// stays.
        /// </summary>
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            try
            {
                PluginContext.Log.Info("GetReceiptByOrderId....");
                var receipt = UdsServiceManager.Receipts.GetReceiptByOrderId(order.Id.ToString()).Result;
                PluginContext.Log.Info($"GetReceiptByOrderId ok {order.Id}");
                decimal sum = 0;
                decimal minSum = 0;
                decimal maxSum = 0;
                if (receipt != null)
                {
                    sum = receipt.PointsSpent;
                    minSum = 0;
                    maxSum = receipt.MaxPoints;
                    PluginContext.Log.Info($"AllowDiscountSum {receipt.MaxPoints}");
                    SetPaymentType(paymentItem.Type, order.Id, sum, minSum, maxSum, operationService);
                    // Set only after SetPaymentType succeeded, so a failure there leaves the
                    // receipt's PaymentTypeId unchanged.
                    receipt.PaymentTypeId = paymentItem.Id.ToString();
                    UdsServiceManager.Receipts.Save(receipt).Wait();
                    PluginContext.Log.Info("Add payment type UDS in receipt id " + receipt.PaymentTypeId);
                }
                else
                {
                    PluginContext.Log.Warn("[OnPaymentAdded] UDS receipt is null");
                }
            }
            catch (Exception ex)
            {
                string msg = UDSHelper.GetErrorMessage(ex);
                PluginContext.Log.Error(msg);
                // Any failure is rethrown as PaymentActionFailedException so the front refuses the
                // payment and shows the message.
                throw new PaymentActionFailedException(msg);
            }
        }

        /// <summary>
        /// Returns true on every call, so preliminary payment editing is never blocked.
        /// </summary>
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            return true;
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Uses the order's cashier id when there is one; otherwise an empty id keeps the receipt's
        /// own CashierId. It spends sum points through PurchaseUDS and prints a slip. Any error
        /// becomes a PaymentActionFailedException that tells the cashier to retry or remove the UDS
        /// discount.
        /// </summary>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                viewManager.ChangeProgressBarMessage(
                    "Обработка транзакции UDS. Пожалуйста подождите...");
                var cashierId = "";
                if (order.Cashier != null) { cashierId = order.Cashier.Id.ToString(); }
                var receipt = PurchaseUDS(sum, order.Id, cashierId);

                viewManager.ChangeProgressBarMessage("Печать Slip чека...");
                PrintReceiptSlip(printer, receipt, order); //Печать Slip чека
            }
            catch (Exception ex)
            {
                string msg = UDSHelper.GetErrorMessage(ex);
                PluginContext.Log.Error("[Pay]: " + msg);
                   throw new PaymentActionFailedException("UDS: " + msg + " \r\nПопробуйте еще раз либо отмените скидку UDS!");
            }
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        #endregion

        public void Dispose()
        {
            PluginContext.Log.Info("UDS payment proccessor dispose...");

            // Disposing the CompositeDisposable ends every notification subscription; disposing it
            // again has no further effect.
            subscriptions?.Dispose();
            PluginContext.Log.Info("UDS payment proccessor dispose ok");
        }
    }
}
