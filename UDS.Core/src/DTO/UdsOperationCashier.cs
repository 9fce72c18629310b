/*
 * Cashier block of an operation request; CreateOperation attaches one only when the receipt has a
 * cashier id.
 */
using Newtonsoft.Json;

namespace UDS.Core.DTO
{
    public class UdsOperationCashier : UDS.Core.Interfaces.IUdsOperationCashier
    {
        [JsonProperty("externalId")]
        public string ExternalId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
