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
    /// Shares the uds collection fixture with the plugin tests; xUnit runs one collection's tests
    /// one after another, which matters because settings and stored receipts are shared.
    /// </summary>
    [Collection("uds")]
    public class UdsCoreTests
    {
        private readonly UdsFixture _fixture;

        public UdsCoreTests(UdsFixture fixture)
        {
            _fixture = fixture;
            fixture.UseSettings();
        }

        /// <summary>
        /// Order number and cashier are fixed; only the order id differs per call.
        /// </summary>
        private static UdsDiscountRequest Request(string code, decimal amount, bool byPhone = false) => new UdsDiscountRequest
        {
            DiscountCode = code,
            OrderAmount = amount,
            ByPhone = byPhone,
            OrderId = Guid.NewGuid().ToString(),
            OrderNumber = "7",
            CashierId = "c-1",
            CashierName = "Кассир"
        };

        [Fact]
        public async Task SettingsAreSavedAndReadBackWithDefaultsWhenNoneAreStored()
        {
            _fixture.UseSettings(x => { x.DaysOfTransactStore = 12; x.IikoOnBillChequePrinting = false; });
            var read = await UdsServiceManager.AppSettings.GetSettings();
            Assert.Equal((_fixture.Api.Url, 12, false), (read.UrlApi, read.DaysOfTransactStore, read.IikoOnBillChequePrinting));

            using (var ctx = new Core.DAL.SettingsDbContext())
            {
                // With the settings table emptied, GetSettings falls back to defaults: the public
                // partner URL, saving on, 60 days and no token. The returned object is also the
                // one held in Settings.
                ctx.AppSettings.RemoveRange(ctx.AppSettings);
                ctx.SaveChanges();
            }
            var defaults = await UdsServiceManager.AppSettings.GetSettings();
            Assert.Equal(("https://api.uds.app/partner/v2", true, 60, null), (defaults.UrlApi, defaults.SaveTransactions, defaults.DaysOfTransactStore, defaults.Token));
            Assert.Same(defaults, UdsServiceManager.AppSettings.Settings);
        }

        [Fact]
        public async Task GetCustomerByCodeAnswersThePurchaseOfTheCustomer()
        {
            // Customer 654321 is in the Gold tier at rate 10: on 1000 the discount is 10%, or 100,
            // and MaxPoints is the smaller of the balance and 450.
            var customer = await UdsServiceManager.Customers.GetCustomer("654321", 1000m);
            var stored = _fixture.Customer("654321");
            Assert.Equal((stored.DisplayName, stored.Points, "Gold", 10f), (customer.User.DisplayName, customer.User.Participant.Points, customer.User.Participant.MembershipTier.Name, customer.User.Participant.MembershipTier.Rate));
            Assert.Equal((1000m, 10m, 100m, Math.Min(stored.Points, 450m)), (customer.Purchase.Total, customer.Purchase.DiscountPercent, customer.Purchase.DiscountAmount, customer.Purchase.MaxPoints));
        }

        [Fact]
        public async Task AnUnknownPhoneGivesAPlaceholderAndAnUnknownCodeFails()
        {
            var customer = await UdsServiceManager.Customers.GetCustomer("+79990000000", 250m, true);
            Assert.Equal(("+79990000000", null, 250m, 0m), (customer.User.DisplayName, customer.User.Uid, customer.Purchase.Total, customer.Purchase.MaxPoints));

            var error = await Assert.ThrowsAsync<Exception>(() => UdsServiceManager.Customers.GetCustomer("000000", 250m));
            Assert.Equal("Код ошибки: notFound, сообщение: Customer not found", error.Message);
        }

        [Fact]
        public async Task GetDiscountStoresTheReceiptWithMaxPointsUnderApplyMaxDiscount()
        {
            var request = Request("123456", 1000m);
            // For 123456 on 1000 the cap is 475, so the expected MaxPoints is the smaller of the
            // balance and 475.
            var points = Math.Min(_fixture.Customer("123456").Points, 475m);
            var result = await UdsServiceManager.Customers.GetDiscount(request);
            var stored = await UdsServiceManager.Receipts.GetReceiptByOrderId(request.OrderId);

            Assert.Equal(result.Receipt.Id, stored.Id);
            Assert.Equal((1000m, 50m, 5m, points, points, "123456", "c-1"), (stored.TotalSum, stored.DiscountPercentAmount, stored.DiscountPercent, stored.MaxPoints, stored.PointsSpent, stored.DiscountCode, stored.CashierId));
            // With ApplyMaxDiscount on, all MaxPoints are spent: the discount total is 50 plus the
            // points, and the cash is 950 minus them.
            Assert.Equal((50m + points, 950m - points), (stored.DiscountTotalSum, stored.Cash));

            // Turning it off leaves PointsSpent at zero for the same request.
            _fixture.UseSettings(x => x.ApplyMaxDiscount = false);
            Assert.Equal(0m, (await UdsServiceManager.Customers.GetDiscount(request)).Receipt.PointsSpent);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task CreateOperationWritesThePointsOffAndCompletesTheReceipt(bool saveTransactions)
        {
            // Runs with receipt saving on and off. The operation succeeds either way, but only
            // with saving on is the receipt kept, holding the operation id.
            _fixture.UseSettings(x => x.SaveTransactions = saveTransactions);
            var customer = _fixture.Customer("123456");
            var receipt = (await UdsServiceManager.Customers.GetDiscount(Request("123456", 400m))).Receipt;
            receipt.PointsSpent = 100m;
            var before = customer.Points;

            var result = await UdsServiceManager.Operations.CreateOperation(receipt);

            // Worked: 400 minus the 20 discount minus 100 points leaves 280; 5% of that accrues
            // 14.
            Assert.Equal(Math.Round((400m - 20m - 100m) * 0.05m, 2), result.AccruedPoints);
            Assert.Equal(before - 100m + result.AccruedPoints, customer.Points);
            Assert.True(receipt.IsCompleted);
            var stored = await UdsServiceManager.Receipts.GetReceipt(receipt.Id);
            Assert.Equal(saveTransactions, stored != null);
            Assert.Equal(saveTransactions ? result.Id : 0, stored?.OperationId ?? 0);
        }

        [Fact]
        public async Task PointsAboveTheLimitAreRefused()
        {
            var receipt = (await UdsServiceManager.Customers.GetDiscount(Request("654321", 40m))).Receipt;
            receipt.PointsSpent = receipt.MaxPoints + 1;

            var error = await Assert.ThrowsAsync<Exception>(() => UdsServiceManager.Operations.CreateOperation(receipt));
            Assert.StartsWith("Код ошибки: invalidChecksum", error.Message);
            Assert.False((await UdsServiceManager.Receipts.GetReceipt(receipt.Id)).IsCompleted);
        }

        [Fact]
        public async Task RefundOfTheWholeGivesThePointsBackOnce()
        {
            var customer = _fixture.Customer("123456");
            var before = customer.Points;
            var receipt = (await UdsServiceManager.Customers.GetDiscount(Request("123456", 200m))).Receipt;
            await UdsServiceManager.Operations.CreateOperation(receipt);
            // Refunding the full total reverses the operation, restores the balance and deletes
            // the receipt; a second refund by the same operation id throws.
            receipt.RefundAmount = receipt.TotalSum;

            var refund = await UdsServiceManager.Operations.Refund(receipt);

            Assert.Equal(("REVERSAL", before), (refund.Status, customer.Points));
            Assert.Null(await UdsServiceManager.Receipts.GetReceipt(receipt.Id));
            await Assert.ThrowsAsync<Exception>(() => UdsServiceManager.Operations.Refund(receipt.OperationId));
        }

        [Fact]
        public async Task ReceiptsAreSavedOncePerOrderReadAndRemoved()
        {
            var first = new UdsReceipt { OrderId = Guid.NewGuid().ToString(), TotalSum = 10m };
            var second = new UdsReceipt { OrderId = first.OrderId, TotalSum = 20m, PaymentTypeId = "p" };
            await UdsServiceManager.Receipts.Save(first);
            // A second save for the same order replaces the first: the first id no longer
            // resolves, and the order has one receipt.
            await UdsServiceManager.Receipts.Save(second);

            Assert.Null(await UdsServiceManager.Receipts.GetReceipt(first.Id));
            Assert.Equal((20m, "p"), ((await UdsServiceManager.Receipts.GetReceipt(second.Id)).TotalSum, (await UdsServiceManager.Receipts.GetReceiptByOrderId(first.OrderId)).PaymentTypeId));
            Assert.Single(await UdsServiceManager.Receipts.GetAll(), x => x.OrderId == first.OrderId);

            await UdsServiceManager.Receipts.Remove(second);
            Assert.Null(await UdsServiceManager.Receipts.GetReceiptByOrderId(first.OrderId));
        }

        [Fact]
        public async Task WithoutATokenNoCallIsMade()
        {
            // With an empty token, CreateOperation throws ArgumentNullException and the balance is
            // unchanged.
            _fixture.UseSettings(x => x.Token = "");
            var customer = _fixture.Customer("123456");
            var before = customer.Points;
            var receipt = new UdsReceipt { DiscountCode = "123456", TotalSum = 100m, PointsSpent = 10m };

            await Assert.ThrowsAsync<ArgumentNullException>(() => UdsServiceManager.Operations.CreateOperation(receipt));
            Assert.Equal(before, customer.Points);
        }

        [Fact]
        public void LogEventsReachTheirHandlersAndTheOwnLog()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            Jalvivex.Log.LogService.Init(file);
            var seen = "";
            UdsServiceManager.Log.LogEventInfo = x => seen += "I:" + x;
            UdsServiceManager.Log.LogEventWarn = x => seen += "W:" + x;
            UdsServiceManager.Log.LogEventError = x => seen += "E:" + x;
            // Handlers get every event, but only messages logged while IsOwnLog is true reach the
            // file; the finally block restores the shared log state.
            UdsServiceManager.Log.IsOwnLog = false;
            try
            {
                UdsServiceManager.Log.LogInfo("a");
                UdsServiceManager.Log.IsOwnLog = true;
                UdsServiceManager.Log.LogWarn("b");
                UdsServiceManager.Log.LogError("c");
            }
            finally
            {
                UdsServiceManager.Log.IsOwnLog = false;
                UdsServiceManager.Log.LogEventInfo = UdsServiceManager.Log.LogEventWarn = UdsServiceManager.Log.LogEventError = null;
            }
            Assert.Equal("I:aW:bE:c", seen);
            var text = UdsFixture.ReadLog(file);
            // Each line's leading bracketed field before the level is cut off, leaving only the
            // Warn and Error lines.
            Assert.Equal(new[] { "[Warn] b", "[Error] c" }, text.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Substring(x.IndexOf("][") + 1).Trim()));
        }
    }
}
