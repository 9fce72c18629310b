/*
 * Result of a customer lookup. The sole constructor takes concrete user and purchase types, so
 * Json.NET fills these interface-typed properties from the user and purchase keys.
 */
using UDS.Core.Interfaces;

namespace UDS.Core.DTO
{
    public class UdsCustomer : IUdsCustomer
    {
        [Newtonsoft.Json.JsonProperty("user")]
        public IUdsUser User { get; set; }

        [Newtonsoft.Json.JsonProperty("code")]
        public string Code { get; set; }

        [Newtonsoft.Json.JsonProperty("purchase")]
        public IUdsPurchase Purchase { get; set; }

        public UdsCustomer(UdsUser user, UdsPurchase purchase)
        {
            this.User = user;
            this.Purchase = purchase;
        }
    }
}
