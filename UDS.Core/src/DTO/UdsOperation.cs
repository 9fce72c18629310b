using UDS.Core.Interfaces;

namespace UDS.Core.DTO
{
    ///<summary>
    /// {"participant":{"phone":""},"nonce":"invoice-447","code":"","cashier":{"externalId":"","name":""},"receipt":{"number":"1","cash":0,"points":0,"total":20.0}}
    ///</summary>
    public class UdsOperation : IUdsOperation
    {
        ///<summary>
        /// (string Код скидки клиента или оператора коррекции)
        ///</summary>
        [Newtonsoft.Json.JsonProperty("code")]
        public string Code { get; set; }

        ///<summary>
        /// (string Уникальный идентификатор покупки в системе партнёра)
        ///</summary>
        [Newtonsoft.Json.JsonProperty("nonce")]
        public string Nonce { get; set; }

        ///<summary>
        /// (OperationCashier_v2  Информация о кассире на кассовом узле)
        ///</summary>
        [Newtonsoft.Json.JsonProperty("cashier")]
        public IUdsOperationCashier Cashier { get; set; }

        ///<summary>
        /// Receipt  Детали чека на покупку
        ///</summary>
        [Newtonsoft.Json.JsonProperty("receipt")]
        public IUdsOperationReceipt Receipt { get; set; }

        /// <summary>
        /// The initializer is overwritten by the constructor, so a null argument leaves Participant
        /// null and it is omitted when serialized.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("participant")]
        public IUdsOperationParticipant Participant { get; set; } = new UdsOperationParticipant();

        public UdsOperation(UdsOperationParticipant participant, UdsOperationCashier cashier, UdsOperationReceipt receipt)
        {
            this.Participant = participant;
            this.Cashier = cashier;
            this.Receipt = receipt;
        }
    }
}
