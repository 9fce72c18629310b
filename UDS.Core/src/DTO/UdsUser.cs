/*
 * User inside a customer lookup. The only constructor takes a concrete participant, so Json.NET
 * fills the interface-typed Participant from the participant key.
 */
using Newtonsoft.Json;
using UDS.Core.Interfaces;

namespace UDS.Core.DTO
{    
    public class UdsUser : IUdsUser
    {
        [JsonProperty("uid")]
        public string Uid { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("participant")]
        public IUdsParticipant Participant { get; set; }

        public UdsUser(UdsParticipant participant)
        {
            this.Participant = participant;
        }
    }
}
