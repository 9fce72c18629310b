using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.InMemory;
using Resto.Front.Api.UDS;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UDS.Core.DTO;
using UDS.Core.Interfaces;
using UDS.Core.Services;
using Xunit;

namespace UDS.Tests
{
    /// <summary>
    /// The plug-in as the front loads it: the in-memory front up, the partner API stand-in behind
    /// the settings, UdsIIkoPlugin created as the front creates it.
    /// </summary>
    [Collection("uds")]
    public class PluginTests : IDisposable
    {
        private readonly UdsFixture _fixture;
        private readonly InMemoryFront _front = new InMemoryFront();
        /// <summary>
        /// Its key matches the UDS key the plugin registers its payment system under, as the first
        /// test checks.
        /// </summary>
        private readonly PaymentType _uds = new PaymentType { Name = "UDS", PaymentSystemKey = "UDS" };
        private UdsIIkoPlugin _plugin;

        public PluginTests(UdsFixture fixture)
        {
            _fixture = fixture;
            fixture.UseSettings();
            _front.Cashier = new User { Name = "Кассир", Pin = "1111" };
            // The second user's PIN is the one the plugin authenticates with;
            // WithoutThePluginUserThePaymentIsRefused removes this user to show the payment then
            // fails.
            _front.Users.AddRange(new[] { _front.Cashier, new User { Name = "Plugin", Pin = "PLUGIN_USER_PIN" } });
            _front.PaymentTypes.Add(_uds);
            // The flexible-sum discount the plugin applies when the payment is added; without it,
            // AddPayment is refused.
            _front.DiscountTypes.Add(new DiscountType { Name = "Скидка UDS", DiscountByFlexibleSum = true });
            // Created last, once the front already holds the users, payment type and discount
            // type.
            _plugin = new UdsIIkoPlugin();
        }

        public void Dispose() => _plugin.Dispose();

        /// <summary>
        /// Looks up the stored receipt by order id, blocking on the task; null when none is stored.
        /// </summary>
        private static IUdsReceipt Receipt(Order order) => UdsServiceManager.Receipts.GetReceiptByOrderId(order.Id.ToString()).Result;

        /// <summary>
        /// Creates the next-numbered order, queues the dialog answer the plugin will receive and
        /// runs CollectData, which is where the plugin asks for the code or phone.
        /// </summary>
        private Order Identified(IInputDialogResult answer, decimal sum = 1000m)
        {
            var order = _front.CreateOrder(_front.Orders.Count + 1, sum);
            _front.ViewManager.InputDialogResult = answer;
            _front.CollectData(order, _uds);
            return order;
        }

        /// <summary>
        /// Identifies the order by code, adds the UDS payment with the points as its sum and pays
        /// it, returning both for the return and cancel tests.
        /// </summary>
        private (Order, PaymentItem) Paid(string code, decimal points)
        {
            var order = Identified(new StringInputDialogResult { Result = code });
            var item = _front.AddPayment(order, _uds);
            InMemoryFront.SetPaymentSum(item, points);
            _front.Pay(order, item);
            return (order, item);
        }

        [Fact]
        public void LoadingRegistersThePaymentSystemAndTheMenuButtonUntilDisposed()
        {
            Assert.Equal("UDS", _front.PaymentSystems["UDS"].PaymentSystemName);
            Assert.Contains("UDS: настройки", _front.MenuButtons.Keys);

            // Disposing must unregister everything: afterwards the payment systems and menu
            // buttons are empty and PrintBill yields nothing.
            _plugin.Dispose();
            Assert.Empty(_front.PaymentSystems);
            Assert.Empty(_front.MenuButtons);
            Assert.Null(_front.PrintBill(_front.CreateOrder(1, 10m)));
        }

        [Fact]
        public void CollectDataByCodeStoresTheReceiptAndNotifies()
        {
            var order = Identified(new StringInputDialogResult { Result = "123456" });

            var receipt = Receipt(order);
            // Code 123456 on a 1000 order gives a percent-discount amount of 50 and no points
            // spent yet.
            Assert.Equal(("123456", false, 0m, 50m, 1000m), (receipt.DiscountCode, receipt.IsDiscountByPhone, receipt.PointsSpent, receipt.DiscountPercentAmount, receipt.TotalSum));
            Assert.Equal(_front.Cashier.Id.ToString(), receipt.CashierId);
            Assert.Contains(_front.Messages, x => x.StartsWith("Данные UDS успешно сохранены") && x.Contains("Анна Петрова"));
        }

        [Fact]
        public void TheOwnLogIsWrittenInTheLogFolderOnlyWhenLoggingIsOn()
        {
            var on = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var off = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // Runs twice, with logging on and then off. Each pass disposes the plugin and creates
            // a new one after changing the settings, and the unknown code 999999 makes CollectData
            // fail so an error is logged.
            foreach (var (folder, logging) in new[] { (on, true), (off, false) })
            {
                _plugin.Dispose();
                _fixture.UseSettings(x => (x.LogFolder, x.IsLogging) = (folder, logging));
                _plugin = new UdsIIkoPlugin();
                Assert.Throws<PaymentActionFailedException>(() => Identified(new StringInputDialogResult { Result = "999999" }));
            }
            Assert.Contains("[Error] Код ошибки: notFound, сообщение: Customer not found", UdsFixture.ReadLog(Path.Combine(on, "UDS.log")));
            Assert.False(Directory.Exists(off));
            Directory.Delete(on, true);
        }

        [Fact]
        public void CollectDataByPhoneMarksTheReceipt()
        {
            var order = Identified(new PhoneInputDialogResult { PhoneNumber = "+79031112233" });

            var receipt = Receipt(order);
            Assert.Equal(("+79031112233", true, 0m), (receipt.DiscountCode, receipt.IsDiscountByPhone, receipt.MaxPoints - _fixture.Customer("654321").Points));
        }

        [Fact]
        public void ABlankAnswerOrAnEmptyOrderIsRefused()
        {
            // A blank card track counts as the user cancelling the input.
            var blank = Assert.Throws<PaymentActionFailedException>(() => Identified(new CardInputDialogResult { Track2 = " " }));
            Assert.Equal("Ввод кода скидки отменен пользователем!", blank.Message);

            var order = _front.CreateOrder(9, 10m);
            // An order with no items is refused by CollectData, and no receipt is stored for it.
            order.Items.Clear();
            var empty = Assert.Throws<PaymentActionFailedException>(() => _front.CollectData(order, _uds));
            Assert.Equal("Оплата пустого заказа невозможна!", empty.Message);
            Assert.Null(Receipt(order));
        }

        [Fact]
        public async Task ACodeStoredAtPreBillSkipsTheDialog()
        {
            var order = _front.CreateOrder(3, 500m);
            // Stores a receipt and then pending transaction info with the same code, as a pre-bill
            // would. CollectData must then reuse the code without progress messages and clear the
            // pending info.
            await UdsServiceManager.Customers.GetDiscount(new UdsDiscountRequest { DiscountCode = "123456", OrderAmount = 500m, OrderId = order.Id.ToString(), OrderNumber = "3" }, true);
            UDSHelper.SaveTransactionInfo(new UdsTransactionInfo { OrderId = order.Id, UdsCode = "123456" });

            _front.CollectData(order, _uds);

            Assert.Empty(_front.ViewManager.ProgressMessages);
            Assert.StartsWith("Код скидки UDS уже был введен: 123456", _front.Messages.Single());
            Assert.Null(UDSHelper.GetTransactionInfo(order.Id));
        }

        [Fact]
        public void OnPaymentAddedBoundsThePaymentAndAddsThePercentDiscount()
        {
            var order = Identified(new StringInputDialogResult { Result = "123456" });
            var item = _front.AddPayment(order, _uds);
            var receipt = Receipt(order);

            // The payment starts at zero with its upper bound at the receipt's MaxPoints, and the
            // order total falls from 1000 to 950 by the percent discount; a sum above the bound is
            // rejected.
            Assert.Equal((0m, 0m, receipt.MaxPoints), (item.Sum, item.MinSum, item.MaxSum));
            Assert.Equal(950m, order.ResultSum);
            Assert.Equal(item.Id.ToString(), receipt.PaymentTypeId);
            Assert.Throws<InvalidOperationException>(() => InMemoryFront.SetPaymentSum(item, receipt.MaxPoints + 1));

            // With the discount type gone, adding the payment to a second order is refused,
            // leaving the 100 total and no payment.
            _front.DiscountTypes.Clear();
            var second = _front.CreateOrder(5, 100m);
            _front.CollectData(second, _uds);
            var error = Assert.Throws<PaymentActionFailedException>(() => _front.AddPayment(second, _uds));
            Assert.Equal(("Необходимо добавить скидку UDS в back office", 100m), (error.Message, second.ResultSum));
            Assert.Empty(second.Payments);
        }

        [Fact]
        public void WithoutThePluginUserThePaymentIsRefused()
        {
            _front.Users.RemoveAll(x => x.Pin == "PLUGIN_USER_PIN");
            var order = Identified(new StringInputDialogResult { Result = "123456" });

            Assert.Throws<PaymentActionFailedException>(() => _front.AddPayment(order, _uds));

            // The refused payment leaves no payment, the full 1000 total and no payment id on the
            // receipt.
            Assert.Equal((0, 1000m, (string)null), (order.Payments.Count, order.ResultSum, Receipt(order).PaymentTypeId));
            Assert.Contains("WARN Cannot authenticate. Check pin for plugin user.", _front.Log.Lines);
        }

        [Fact]
        public void PayWritesThePointsOffAndPrintsTheSlip()
        {
            var customer = _fixture.Customer("123456");
            var before = customer.Points;

            var (order, _) = Paid("123456", 20m);

            var receipt = Receipt(order);
            Assert.True(receipt.IsCompleted);
            // Worked: 1000 minus the 50 discount minus 20 points leaves 930; 5% of that accrues
            // 46.5, so the balance moves by -20 + 46.5.
            Assert.Equal(before - 20m + Math.Round((1000m - 50m - 20m) * 0.05m, 2), customer.Points);
            var slip = _front.Printer.Slips.Single();
            // The slip reports 70 written off (the 50 discount plus the 20 points) and carries the
            // receipt's operation id.
            Assert.Contains(slip.Elements("pair"), x => (string)x.Attribute("left") == "Списано баллов" && (string)x.Attribute("right") == "70");
            Assert.Contains(slip.Elements("pair"), x => (string)x.Attribute("left") == "ID транзакции" && (string)x.Attribute("right") == receipt.OperationId.ToString());
        }

        [Fact]
        public void ReturnPaymentRefundsAndAFailedRefundAsks()
        {
            var customer = _fixture.Customer("123456");
            var before = customer.Points;
            var (order, item) = Paid("123456", 10m);

            // A return gives the 10 points back, drops the receipt and prints a cancellation slip.
            _front.ReturnPayment(order, item);

            Assert.Equal(before, customer.Points);
            Assert.Null(Receipt(order));
            Assert.Contains(_front.Printer.Slips.Last().Elements("center"), x => x.Value == "Отмена транзакции");

            var (failing, failingItem) = Paid("123456", 10m);
            // A wrong token makes the refund fail. The plugin then asks a yes/no question, and
            // answering no throws the cancel message.
            _fixture.UseSettings(x => x.Token = "wrong");
            var asked = "";
            _front.ViewManager.AnswerYesNo = question => { asked = question; return false; };
            var error = Assert.Throws<PaymentActionFailedException>(() => _front.ReturnPayment(failing, failingItem));
            Assert.Equal("Операция возврата отменена пользователем!", error.Message);
            Assert.StartsWith("Внимание при отмене транзакции UDS", asked);
        }

        [Fact]
        public void EmergencyCancelRefundsAndKeepsTheReceipt()
        {
            var customer = _fixture.Customer("123456");
            var before = customer.Points;
            var (order, item) = Paid("123456", 10m);

            // Unlike a return, an emergency cancel refunds the points but keeps the receipt.
            _front.EmergencyCancelPayment(order, item);

            Assert.Equal(before, customer.Points);
            Assert.NotNull(Receipt(order));
            Assert.Contains(_front.Printer.Slips.Last().Elements("center"), x => x.Value == "Отмена транзакции");
        }

        [Fact]
        public void StornoRefundsACompletedReceipt()
        {
            var customer = _fixture.Customer("654321");
            var before = customer.Points;
            var (order, _) = Paid("654321", 5m);

            // Storno of a completed receipt restores the 5 points, drops the receipt and reports
            // success.
            _front.Storno(order);

            Assert.Equal(before, customer.Points);
            Assert.Null(Receipt(order));
            Assert.Contains("Отмена транзакции UDS прошла успешно!.", _front.Messages);
        }

        [Fact]
        public void TheFiscalChequeAccruesForAPhoneCustomerOnlyWithAutoAccrual()
        {
            var customer = _fixture.Customer("654321");
            var before = customer.Points;
            var order = Identified(new PhoneInputDialogResult { PhoneNumber = "+79031112233" }, 300m);

            _front.CloseOrder(order);

            // Closing the order for a phone customer accrues on 300 minus the 30 discount: 270 at
            // 10% gives 27.
            Assert.Equal(before + (300m - 30m) * 0.10m, customer.Points);
            Assert.True(Receipt(order).IsCompleted);

            _plugin.Dispose();
            // AutoAccrual is a shared static setting. The plugin is recreated with it off, and the
            // finally block sets it back so later tests see it on.
            Resto.Front.Api.UDS.Properties.Settings.Default.AutoAccrual = false;
            try
            {
                _plugin = new UdsIIkoPlugin();
                var skipped = Identified(new PhoneInputDialogResult { PhoneNumber = "+79031112233" }, 300m);
                _front.CloseOrder(skipped);
                // Without auto accrual, the receipt stays incomplete after the order is closed.
                Assert.False(Receipt(skipped).IsCompleted);
            }
            finally
            {
                Resto.Front.Api.UDS.Properties.Settings.Default.AutoAccrual = true;
            }
        }

        [Fact]
        public void ADeletedOrdersPendingDataIsDropped()
        {
            var order = Identified(new StringInputDialogResult { Result = "123456" });
            UDSHelper.SaveTransactionInfo(new UdsTransactionInfo { OrderId = order.Id, UdsCode = "123456" });

            // Deleting the order removes both its receipt and its pending transaction info.
            _front.DeleteOrder(order);

            Assert.Null(Receipt(order));
            Assert.Null(UDSHelper.GetTransactionInfo(order.Id));
        }
    }
}
