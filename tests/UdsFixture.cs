/*
 * Starts a partner API server on a free loopback port, records the stored settings row and the ids
 * of existing receipts, then saves settings that point at that server. Tests can call UseSettings
 * to save changed settings. On dispose, receipts added since construction are removed, the
 * settings table is restored from the record, and the server is disposed. Test parallelization is
 * off for the assembly, so no tests run concurrently against this shared stored state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UDS.Core.DAL;
using UDS.Core.Interfaces;
using UDS.Core.Services;
using UdsPartnerApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UDS.Tests
{
    /// <summary>
    /// The partner API stand-in on a free loopback port, with the stored settings pointed at it;
    /// on dispose the settings and receipts stored before the tests are put back.
    /// </summary>
    public sealed class UdsFixture : IDisposable
    {
        private readonly UdsAppSettings _stored;
        private readonly HashSet<Guid> _receipts;

        public PartnerApiServer Api { get; }

        public UdsFixture()
        {
            Api = new PartnerApiServer(Path.Combine(AppContext.BaseDirectory, "partner-data.json"), FreePort());
            using (var ctx = new SettingsDbContext())
            {
                // Null when no settings row exists. Untracked, so Dispose can add it to a new
                // context.
                _stored = ctx.AppSettings.AsNoTracking().FirstOrDefault();
            }
            _receipts = UdsServiceManager.Receipts.GetAll().Result.Select(x => x.Id).ToHashSet();
            UseSettings();
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick an unused port. The listener is stopped so the server can
            // bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The text of a log file that NLog still holds open, once NLog has flushed it.
        /// </summary>
        public static string ReadLog(string file)
        {
            NLog.LogManager.Flush();
            using (var reader = new StreamReader(File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        public PartnerCustomer Customer(string code) => Api.Data.Customers.First(x => x.Code == code);

        public void UseSettings(Action<IUdsAppSettings> change = null)
        {
            var settings = new Core.DTO.UdsAppSettings { UrlApi = Api.Url, CompanyId = Api.Data.CompanyId, Token = Api.Data.Token };
            // Runs after the defaults are set, so a test's change overrides them. With no change,
            // the defaults are saved unchanged.
            change?.Invoke(settings);
            UdsServiceManager.AppSettings.SaveSettings(settings).Wait();
        }

        public void Dispose()
        {
            foreach (var receipt in UdsServiceManager.Receipts.GetAll().Result.Where(x => !_receipts.Contains(x.Id)))
            {
                UdsServiceManager.Receipts.Remove(receipt).Wait();
            }
            using (var ctx = new SettingsDbContext())
            {
                // Clears every row, including those the tests saved, so only the recorded row
                // remains, or none if there was none.
                ctx.AppSettings.RemoveRange(ctx.AppSettings);
                if (_stored != null)
                {
                    ctx.AppSettings.Add(_stored);
                }
                ctx.SaveChanges();
            }
            UdsServiceManager.AppSettings.GetSettings().Wait();
            Api.Dispose();
        }
    }

    /// <summary>
    /// Test classes in the "uds" collection share one fixture instance.
    /// </summary>
    [CollectionDefinition("uds")]
    public class UdsCollection : ICollectionFixture<UdsFixture>
    {
    }
}
