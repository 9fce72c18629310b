/*
 * Plain shapes used around HTTP calls. The purchase request serializes itself compactly, the error
 * shape is what CheckError reads from a failed response, and the company, marketing and
 * receipt-line shapes carry lower-case or plain names that bind to JSON keys without attributes.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using UDS.Core.Interfaces;

namespace UDS.Core.Models
{
    public class UdsRequestPurchase
    {
        [DefaultValue("")]
        [JsonProperty("customerId")]
        public string CustomerId { get; set; }

        [DefaultValue("")]
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("total")]
        [DefaultValue(0)]
        public decimal Total { get; set; }
        [JsonProperty("scores")]
        [DefaultValue(0)]
        public decimal Scores { get; set; }
        [JsonProperty("cash")]
        [DefaultValue(0)]
        public decimal Cash { get; set; }

        [JsonProperty("invoiceNumber")]
        [DefaultValue("")]
        public string InvoiceNumber { get; set; }

        [JsonProperty("cashierExternalId")]
        [DefaultValue("")]
        public string CashierExternalId { get; set; }

        [JsonProperty("phone")]
        [DefaultValue("")]
        public string Phone { get; set; }

        /// <summary>
        /// Ignoring both nulls and values equal to their DefaultValue drops empty strings and zero
        /// amounts. For example, a purchase with only Code "abc" and Total 100 becomes
        /// {"code":"abc","total":100.0}.
        /// </summary>
        public string Serialize()
        {
            var jss = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Ignore
            };
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, jss);
        }
    }

    public class UdsMarketingSettings
    {
        public decimal discountBase { get; set; }
        public decimal discountLevel1 { get; set; }
        public decimal discountLevel2 { get; set; }
        public decimal discountLevel3 { get; set; }
        public decimal maxScoresDiscount { get; set; }
    }

    /// <summary>
    /// Deserialized by CheckError when a failing response body mentions an error code.
    /// </summary>
    public class UdsError
    {
        public string errorCode { get; set; }
        public string message { get; set; }
    }

    public class UdsCompany
    {
        public long id { get; set; }
        public string baseDiscountPolicy { get; set; }
        public string currency { get; set; }
        public UdsMarketingSettings marketingSettings { get; set; }
        public string name { get; set; }
        public string promoCode { get; set; }
    }

    public class UDSReceiptItem : IUdsReceiptItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public decimal Sum { get; set; }
        public decimal Quantity { get; set; }
        public string ParentID { get; set; }
    }
}
