/*
 * Deserialized from operation and refund responses; CreateOperation copies Id into the receipt's
 * OperationId, and Refund later sends it back.
 */
using System;
using UDS.Core.Interfaces;

namespace UDS.Core.DTO
{
    public class UdsOperationResult : IUdsOperationResult
    {
        public long Id { get; set; }

        public string Status { get; set; }

        public decimal CurrentDiscountRate { get; set; }

        public decimal CurrentScoresRate { get; set; }

        public decimal AccruedPoints { get; set; }

        public DateTimeOffset Created { get; set; }
    }
}
