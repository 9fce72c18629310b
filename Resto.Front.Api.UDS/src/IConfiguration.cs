namespace Resto.Front.Api.UDS
{
    /// <summary>
    /// The plug-in's own settings, read through ServiceConfiguration.
    /// </summary>
    public interface IConfiguration
    {
        bool AutoAccrual { get; }
        bool SendReceiptToEmail { get; }
    }
}
