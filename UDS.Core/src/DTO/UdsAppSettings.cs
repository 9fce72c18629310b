/*
 * Carries the credentials, API address, logging, transaction-storage and discount options that the
 * services read through UdsServiceManager.AppSettings.Settings, with defaults that apply when
 * nothing has been stored yet.
 */
using System;
using System.Reflection;
using UDS.Core.Interfaces;

namespace UDS.Core.DTO
{
    public class UdsAppSettings : IUdsAppSettings
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Token { get; set; }

        public string CompanyId { get; set; }

        public string UrlApi { get; set; } = "https://api.uds.app/partner/v2";

        public bool ExcludeProducts { get; set; }
        public bool IsLogging { get; set; } = true;
        /// <summary>
        /// Defaults to a logs folder beside the executing assembly.
        /// </summary>
        public string LogFolder { get; set; } = System.IO.Path.Combine(
                                System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                               "logs");

        public bool SaveTransactions { get; set; } = true;
        public int DaysOfTransactStore { get; set; } = 60;

        /// <summary>
        /// Read by GetDiscount: when true, the receipt's PointsSpent starts at the customer's
        /// maximum allowed points instead of 0.
        /// </summary>
        public bool ApplyMaxDiscount { get; set; } = true;
        public bool? IikoOnBillChequePrinting { get; set; }
    }
}
