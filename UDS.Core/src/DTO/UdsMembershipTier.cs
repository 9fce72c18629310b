/*
 * Loyalty level of a participant. Json.NET must call the only constructor, matching the parameter
 * to the conditions key, so the interface-typed Conditions receives a concrete UdsConditions.
 */
using UDS.Core.Interfaces;

namespace UDS.Core.DTO
{
    public class UdsMembershipTier : IUdsMembershipTier
    {
        [Newtonsoft.Json.JsonProperty("uid")]   
        public string Uid { get; set; }

        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("rate")]
        public float Rate { get; set; }

        [Newtonsoft.Json.JsonProperty("conditions")]
        public IUdsConditions Conditions { get; set; }

        public UdsMembershipTier(UdsConditions conditions)
        {
            Conditions = conditions;
        }
    }
}
