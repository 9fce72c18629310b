/*
 * Entity row of the Transactions table in TransactDbContext, with one property per column. It has
 * the DTO receipt's stored members but does not implement IUdsReceipt.
 */
using System;

namespace UDS.Core.DAL
{
    /// <summary>
    /// A row of the Transactions table. The derived sums are not stored.
    /// </summary>
    public class UdsReceipt
    {
        /// <summary>
        /// No default here, unlike the DTO: an unset Id is Guid.Empty, and a second row with it
        /// would collide on the primary key.
        /// </summary>
        public Guid Id { get; set; }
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
        /// <summary>
        /// A long, to fit the INTEGER NOT NULL column, which SQLite stores in up to 64 bits.
        /// </summary>
        public long OperationId { get; set; }
        public bool IsCompleted { get; set; }
        public string PaymentTypeId { get; set; }
    }
}
