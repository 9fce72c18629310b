/*
 * Static entry point to the services. Log and AppSettings return singletons, while each read of
 * Operations, Customers or Receipts creates a new instance; Version gives the assembly version as
 * major.minor.build.
 */
using Jalvivex.Infrastructure.Singleton;
using System;
using System.Reflection;
using UDS.Core.Interfaces;

namespace UDS.Core.Services
{
    public static class UdsServiceManager
    {
        public static IUdsLogService Log => UdsLogService.Instance;
        /// <summary>
        /// The first access constructs the settings singleton, which loads the stored settings from
        /// the database before returning.
        /// </summary>
        public static IUdsSettingsService AppSettings => UdsSettingsService.Instance;
        public static IUdsOperationService Operations => new UdsOperationService();
        public static IUdsCustomerService Customers => new UdsCustomerService();
        public static IUdsReceiptService Receipts => new UdsReceiptService();
        public static string Author => "Иван И. Иванов";
        public static string Version
        {
            get
            {
                var ver = typeof(UdsServiceManager).Assembly.GetName().Version;

                return $"{ver.Major}.{ver.Minor}.{ver.Build}";
            }
        }
    }
}
