/*
 * Entity row of the AppSettings table in SettingsDbContext; each property matches the column of
 * the same name. The class also implements IUdsAppSettings.
 */
using System;
using UDS.Core.Interfaces;

namespace UDS.Core.DAL
{
    /// <summary>
    /// The one row of the AppSettings table.
    /// </summary>
    public class UdsAppSettings : IUdsAppSettings
    {
        public Guid Id { get; set; }
        public string Token { get; set; }
        public string CompanyId { get; set; }
        public string UrlApi { get; set; }
        public bool ExcludeProducts { get; set; }
        public bool IsLogging { get; set; }
        public string LogFolder { get; set; }
        public bool SaveTransactions { get; set; }
        public int DaysOfTransactStore { get; set; }
        public bool ApplyMaxDiscount { get; set; }
        /// <summary>
        /// Nullable to match the one AppSettings column created without NOT NULL.
        /// </summary>
        public bool? IikoOnBillChequePrinting { get; set; }
    }
}
