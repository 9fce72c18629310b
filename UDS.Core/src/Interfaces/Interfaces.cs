/*
 * Declares the contracts of the UDS loyalty core: services for settings, receipts, customers,
 * operations and logging, and the shapes of the data they exchange. A receipt is stored per order,
 * fetched back by the order's id through the receipt service and passed to the operation service,
 * which answers with an operation result. Customers and discounts are looked up from a code or
 * phone and an order sum. Customer, user, participant, tier and purchase nest one inside the next,
 * as do the operation's cashier, receipt and participant.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UDS.Core.Interfaces
{
    /// <summary>
    /// Callback type for log sinks; the log service holds one per level, so a host can route info,
    /// warnings and errors to loggers of its own.
    /// </summary>
    public delegate void LogEvent(string text);

    public interface IUdsLogService
    {
        bool IsOwnLog { get; set; }
        LogEvent LogEventInfo { get; set; }
        LogEvent LogEventError { get; set; }
        LogEvent LogEventWarn { get; set; }
        void LogInfo(string text);
        void LogWarn(string text);
        void LogError(string text);
    }

    /// <summary>
    /// Implemented by the DAL entity, with one column of the same name per member in the
    /// AppSettings table.
    /// </summary>
    public interface IUdsAppSettings
    {
        Guid Id { get; set; }
        string Token { get; set; }
        string CompanyId { get; set; }
        string UrlApi { get; set; }
        bool ExcludeProducts { get; set; }
        bool IsLogging { get; set; }
        string LogFolder { get; set; }
        bool SaveTransactions { get; set; }
        int DaysOfTransactStore { get; set; }
        bool ApplyMaxDiscount { get; set; }
        /// <summary>
        /// Nullable to match its column, the only AppSettings column created without NOT NULL.
        /// </summary>
        bool? IikoOnBillChequePrinting { get; set; }
    }

    public interface IUdsSettingsService
    {
        /// <summary>
        /// Settings is the instance in use; the settings window edits a JSON copy of it and passes
        /// the copy to SaveSettings only when applied, so a cancelled edit leaves Settings
        /// unchanged.
        /// </summary>
        IUdsAppSettings Settings { get; }
        Task SaveSettings(IUdsAppSettings settings);
        Task<IUdsAppSettings> GetSettings();
    }

    public interface IUdsOperationService
    {
        Task<IUdsOperationResult> Refund(IUdsReceipt receipt);
        Task<IUdsOperationResult> Refund(long operationId, decimal partialAmount = 0);
        /// <summary>
        /// The accrual path sets PointsSpent to 0 on the receipt before calling this, so the
        /// purchase is registered with no points written off and only accrues.
        /// </summary>
        Task<IUdsOperationResult> CreateOperation(IUdsReceipt receipt);
    }

    public interface IUdsCustomerService
    {
        Task<IUdsCustomer> GetCustomer(string discountCode, decimal receiptSum, bool byPhone = false, bool exchangeCode = false);
        Task<IUdsDiscountRequestResult> GetDiscount(IUdsDiscountRequest discountRequest, bool exchangeCode = false);
    }

    public interface IUdsReceiptService
    {
        Task<IEnumerable<IUdsReceipt>> GetAll();
        Task Remove(IUdsReceipt receipt);
        Task<IUdsReceipt> GetReceipt(Guid Id);
        /// <summary>
        /// Keyed by the order's Guid as a string (the accrual path passes order.Id.ToString());
        /// callers check for a null result.
        /// </summary>
        Task<IUdsReceipt> GetReceiptByOrderId(string orderId);
        Task Save(IUdsReceipt receipt);
    }

    /// <summary>
    /// Implemented by the DTO receipt; the DAL row has the same stored members but not the two
    /// derived sums.
    /// </summary>
    public interface IUdsReceipt
    {
        Guid Id { get; set; }
        string OrderId { get; set; }
        string OrderNumber { get; set; }
        string CustomerId { get; set; }
        string CashierId { get; set; }
        string CashierName { get; set; }
        string DiscountCode { get; set; }
        string ClientCode { get; set; }
        bool IsDiscountByPhone { get; set; }
        decimal TotalSum { get; set; }
        decimal DiscountPercent { get; set; }
        decimal DiscountPercentAmount { get; set; }
        decimal MaxPoints { get; set; }
        decimal PointsSpent { get; set; }
        decimal RefundAmount { get; set; }
        long OperationId { get; set; }
        bool IsCompleted { get; set; }
        string PaymentTypeId { get; set; }
        /// <summary>
        /// In the DTO this is PointsSpent + DiscountPercentAmount, and Cash is TotalSum -
        /// DiscountPercentAmount - PointsSpent; for TotalSum 1000, a percent discount of 50 and 100
        /// points, they are 150 and 850 and together make up TotalSum.
        /// </summary>
        decimal DiscountTotalSum { get; }
        decimal Cash { get; }
    }

    public interface IUdsReceiptItem
    {
        string Id { get; set; }
        string Name { get; set; }
        decimal Price { get; set; }
        decimal Sum { get; set; }
        decimal Quantity { get; set; }
        string ParentID { get; set; }
    }

    public interface IUdsCustomer
    {
        IUdsUser User { get; set; }
        string Code { get; set; }
        IUdsPurchase Purchase { get; set; }
    }

    public interface IUdsUser
    {
        string Uid { get; set; }
        string DisplayName { get; set; }
        string Phone { get; set; }
        IUdsParticipant Participant { get; set; }
    }

    public interface IUdsParticipant
    {
        string Phone { get; set; }
        decimal Points { get; set; }
        IUdsMembershipTier MembershipTier { get; set; }
    }

    public interface IUdsMembershipTier
    {
        string Uid { get; set; }
        string Name { get; set; }
        float Rate { get; set; }
        IUdsConditions Conditions { get; set; }
    }

    public interface IUdsConditions
    {
        IUdsTotalCashSpent TotalCashSpent { get; set; }
    }

    public interface IUdsTotalCashSpent
    {
    }

    /// <summary>
    /// The DTO fills these from the service's JSON fields total, maxPoints, discountAmount and
    /// discountPercent.
    /// </summary>
    public interface IUdsPurchase
    {
        decimal Total { get; set; }
        decimal MaxPoints { get; set; }
        decimal DiscountAmount { get; set; }
        decimal DiscountPercent { get; set; }
    }

    public interface IUdsOperation
    {
        string Code { get; set; }
        string Nonce { get; set; }
        IUdsOperationCashier Cashier { get; set; }
        IUdsOperationReceipt Receipt { get; set; }
        IUdsOperationParticipant Participant { get; set; }
    }

    public interface IUdsOperationCashier
    {
        string ExternalId { get; set; }
        string Name { get; set; }
    }

    public interface IUdsOperationReceipt
    {
        decimal Cash { get; set; }
        string Number { get; set; }
        decimal Points { get; set; }
        decimal Total { get; set; }
    }

    public interface IUdsOperationParticipant
    {
        string Uid { get; set; }
        string Phone { get; set; }
    }

    /// <summary>
    /// AccruedPoints is the figure that the accrual path logs after CreateOperation.
    /// </summary>
    public interface IUdsOperationResult
    {
        long Id { get; set; }
        string Status { get; set; }
        decimal CurrentDiscountRate { get; set; }
        decimal CurrentScoresRate { get; set; }
        decimal AccruedPoints { get; set; }
        DateTimeOffset Created { get; set; }
    }

    public interface IUdsDiscountRequest
    {
        string DiscountCode { get; set; }
        decimal OrderAmount { get; set; }
        string OrderId { get; set; }
        string CashierName { get; set; }
        string OrderNumber { get; set; }
        bool ByPhone { get; set; }
        string CashierId { get; set; }
        Guid OrderUID { get; }
    }

    public interface IUdsDiscountRequestResult
    {
        IUdsCustomer Customer { get; set; }
        IUdsReceipt Receipt { get; set; }
    }
}
