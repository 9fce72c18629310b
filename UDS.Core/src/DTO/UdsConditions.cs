/*
 * Json.NET has no parameterless constructor here, so it builds the object through this
 * constructor, matching the parameter to the totalCashSpent key.
 */
using Newtonsoft.Json;

namespace UDS.Core.DTO
{
    public class UdsConditions : UDS.Core.Interfaces.IUdsConditions
    {
        [JsonProperty("totalCashSpent")]
        public Core.Interfaces.IUdsTotalCashSpent TotalCashSpent { get; set; }

        public UdsConditions(UdsTotalCashSpent totalCashSpent)
        {
            this.TotalCashSpent = totalCashSpent;
        }
    }
}
