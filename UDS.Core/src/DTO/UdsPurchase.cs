using Newtonsoft.Json;
using UDS.Core.Interfaces;

namespace UDS.Core.DTO
{
    /// <summary>
    /// The purchase figures that the service works out for a customer and a total.
    /// </summary>
    public class UdsPurchase : IUdsPurchase
    {
        [JsonProperty("total")]
        public decimal Total { get; set; }

        [JsonProperty("maxPoints")]
        public decimal MaxPoints { get; set; }

        [JsonProperty("discountAmount")]
        public decimal DiscountAmount { get; set; }

        [JsonProperty("discountPercent")]
        public decimal DiscountPercent { get; set; }
    }
}
