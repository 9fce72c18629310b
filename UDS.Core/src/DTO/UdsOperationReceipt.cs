using Newtonsoft.Json;

namespace UDS.Core.DTO
{
    /// <summary>
    /// Детали чека на покупку
    /// </summary>
    public class UdsOperationReceipt : UDS.Core.Interfaces.IUdsOperationReceipt
    {
        ///<summary>
        /// (number Сумма, фактически уплаченная покупателем наличными. Если ничего не заплатил, то 0)
        ///</summary>
        [Newtonsoft.Json.JsonProperty("cash")]
        public decimal Cash { get; set; }

        ///<summary>
        /// (string Номер чека внутри компании)
        ///</summary>
        [Newtonsoft.Json.JsonProperty("number")]
        public string Number { get; set; }

        ///<summary>
        /// (number Сумма баллов, фактически уплаченная покупателем. Если ничего не списываем, то 0)
        ///</summary>
        [Newtonsoft.Json.JsonProperty("points")]
        public decimal Points { get; set; }

        ///<summary>
        /// (number Сумма чека (сумма всех позиций в чеке без корректировок))
        ///</summary>
        [Newtonsoft.Json.JsonProperty("total")]
        public decimal Total { get; set; }
    }
}
