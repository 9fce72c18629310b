using System;
using System.Runtime.Serialization;

namespace Resto.Front.Api.UDS
{
    /// <summary>
    /// What the pre-bill stored for an order: the client's code and whether it was a phone.
    /// </summary>
    [DataContract]
    public class UdsTransactionInfo
    {
        [DataMember]
        public Guid OrderId { get; set; }

        [DataMember]
        public bool IsByPhone { get; set; }

        [DataMember]
        public bool IsClosed { get; set; }

        [DataMember]
        public decimal UdsAmount { get; set; }

        [DataMember]
        public string UdsCode { get; set; }
    }
}
