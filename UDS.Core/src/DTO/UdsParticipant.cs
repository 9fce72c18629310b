/*
 * Participant data inside a user. Json.NET builds it through the single constructor, taking the
 * concrete tier from the membershipTier key.
 */
using UDS.Core.Interfaces;

namespace UDS.Core.DTO
{
    public class UdsParticipant : IUdsParticipant
    {
        [Newtonsoft.Json.JsonProperty("phone")]
        public string Phone { get; set; }

        [Newtonsoft.Json.JsonProperty("points")]
        public decimal Points { get; set; }

        [Newtonsoft.Json.JsonProperty("membershipTier")]
        public IUdsMembershipTier MembershipTier { get; set; }

        public UdsParticipant(UdsMembershipTier membershipTier)
        {
            MembershipTier = membershipTier;
        }
    }
}
