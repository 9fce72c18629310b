using Newtonsoft.Json;

namespace UDS.Core.DTO
{
    /// <summary>
    /// Only one of Uid and Phone is normally filled. Null values are dropped when serialized.
    /// </summary>
    public class UdsOperationParticipant : UDS.Core.Interfaces.IUdsOperationParticipant
    { 
        ///<summary>
        /// Id Участника, если доступен
        ///</summary>
        [JsonProperty("uid")]
        public string Uid { get; set; }   

        ///<summary>
        /// (string Телефон участника, если доступен)
        ///</summary>
        [JsonProperty("phone")]
        public string Phone { get; set; }
    }
}
