using System;
using UDS.Core.Interfaces;

namespace UDS.Core.DTO
{
    /// <summary>
    /// The local receipt of an order. A new Id is generated for each instance, as for the settings.
    /// </summary>
    public class UdsReceipt : IUdsReceipt
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string OrderId { get; set; }
        public string OrderNumber { get; set; }
        public string CustomerId { get; set; }
        public string CashierId { get; set; }
        public string CashierName { get; set; }
        public string DiscountCode { get; set; }
        public string ClientCode { get; set; }
        public bool IsDiscountByPhone { get; set; }
        public decimal TotalSum { get; set; }
        public decimal DiscountPercent { get; set; }
        public decimal DiscountPercentAmount { get; set; }
        public decimal MaxPoints { get; set; }
        public decimal PointsSpent { get; set; }
        public decimal RefundAmount { get; set; }
        public long OperationId { get; set; }
        public bool IsCompleted { get; set; }
        public string PaymentTypeId { get; set; }

        /// <summary>
        /// The whole discount: the points written off plus the percent discount.
        /// </summary>
        public decimal DiscountTotalSum => PointsSpent + DiscountPercentAmount;

        /// <summary>
        /// What the customer pays in money.
        /// </summary>
        public decimal Cash => TotalSum - DiscountPercentAmount - PointsSpent;
    }
}
