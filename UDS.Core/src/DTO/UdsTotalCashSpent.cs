namespace UDS.Core.DTO
{
    /// <summary>
    /// The tier's totalCashSpent condition; the code reads none of its values.
    /// </summary>
    public class UdsTotalCashSpent : UDS.Core.Interfaces.IUdsTotalCashSpent
    {
    }
}
