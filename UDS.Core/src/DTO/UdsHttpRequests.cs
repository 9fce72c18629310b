/*
 * Input and output of a discount lookup: the request collects order and cashier details, and the
 * result pairs the customer found with the receipt built from it.
 */
using Newtonsoft.Json;
using System;
using UDS.Core.Interfaces;

namespace UDS.Core.DTO
{
    public class UdsDiscountRequest : IUdsDiscountRequest
    {
        public string DiscountCode { get; set; }
        public decimal OrderAmount { get; set; }
        public string OrderId { get; set; }
        public string CashierName { get; set; }
        public string OrderNumber { get; set; }
        public bool ByPhone { get; set; }
        public string CashierId { get; set; }
        /// <summary>
        /// Parsed on every read, so it throws if OrderId is null or not in GUID form.
        /// </summary>
        public Guid OrderUID => Guid.Parse(this.OrderId);
    }

    public class UdsDiscountRequestResult : IUdsDiscountRequestResult
    {
        public IUdsCustomer Customer { get; set; }
        public IUdsReceipt Receipt { get; set; }
    }
}
