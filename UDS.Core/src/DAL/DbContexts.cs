/*
 * Keeps receipts and application settings in one SQLite file, reached through two EF6 contexts
 * over a shared base. The provider registration lets EF6 work with SQLite, and the base
 * constructor creates both tables once per process, whichever context is built first. Both models
 * map both entity classes; each context exposes one set.
 */
using Jalvivex.OS;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.IO;

namespace UDS.Core.DAL
{
    /// <summary>
    /// Registers the SQLite provider in code; EF6 finds this class in the contexts' assembly.
    /// </summary>
    public class SQLiteDbConfiguration : DbConfiguration
    {
        public SQLiteDbConfiguration()
        {
            // Registers the ADO.NET factory under both invariant names, so either name in a
            // connection finds SQLite.
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
        }
    }

    /// <summary>
    /// One SQLite file in the application's configuration folder holds both tables; they are
    /// created on first use, as the provider cannot create databases.
    /// </summary>
    public abstract class UdsDbContext : DbContext
    {
        /// <summary>
        /// Worked out once, on first use of the type.
        /// </summary>
        private static readonly string DbPath = Path.Combine(FileSystem.CreateAppDataPath("UDS"), "uds.db");

        private static readonly object _lock = new object();
        private static bool _created;

        /// <summary>
        /// BinaryGUID=False stores Guid keys as text; passing true lets the context dispose the
        /// connection it was given.
        /// </summary>
        protected UdsDbContext() : base(new SQLiteConnection($"Data Source={DbPath};BinaryGUID=False"), true)
        {
            // The lock and the static flag cover both contexts, since they share this constructor.
            lock (_lock)
            {
                if (!_created)
                {
                    // IF NOT EXISTS keeps the rows of an existing file. The columns have to carry
                    // the names of the DAL entities' properties, because the mapping below sets
                    // only the table names.
                    Database.ExecuteSqlCommand(
                        "CREATE TABLE IF NOT EXISTS Transactions (Id GUID PRIMARY KEY NOT NULL, OrderId TEXT, OrderNumber TEXT, " +
                        "CustomerId TEXT, CashierId TEXT, CashierName TEXT, DiscountCode TEXT, ClientCode TEXT, " +
                        "IsDiscountByPhone BIT NOT NULL, TotalSum DECIMAL NOT NULL, DiscountPercent DECIMAL NOT NULL, " +
                        "DiscountPercentAmount DECIMAL NOT NULL, MaxPoints DECIMAL NOT NULL, PointsSpent DECIMAL NOT NULL, " +
                        "RefundAmount DECIMAL NOT NULL, OperationId INTEGER NOT NULL, IsCompleted BIT NOT NULL, PaymentTypeId TEXT);" +
                        "CREATE TABLE IF NOT EXISTS AppSettings (Id GUID PRIMARY KEY NOT NULL, Token TEXT, CompanyId TEXT, UrlApi TEXT, " +
                        "ExcludeProducts BIT NOT NULL, IsLogging BIT NOT NULL, LogFolder TEXT, SaveTransactions BIT NOT NULL, " +
                        "DaysOfTransactStore INTEGER NOT NULL, ApplyMaxDiscount BIT NOT NULL, IikoOnBillChequePrinting BIT);");
                    // Set only after the command succeeds, so a failed create is tried again by
                    // the next context.
                    _created = true;
                }
            }
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Both entities are mapped in each context's model, so each context knows both tables.
            modelBuilder.Entity<UdsReceipt>().ToTable("Transactions");
            modelBuilder.Entity<UdsAppSettings>().ToTable("AppSettings");
        }
    }

    public class TransactDbContext : UdsDbContext
    {
        /// <summary>
        /// A null initializer stops EF from checking or creating the database; the schema comes
        /// only from the CREATE statements in the base constructor.
        /// </summary>
        static TransactDbContext() => Database.SetInitializer<TransactDbContext>(null);

        public DbSet<UdsReceipt> Transactions { get; set; }
    }

    public class SettingsDbContext : UdsDbContext
    {
        static SettingsDbContext() => Database.SetInitializer<SettingsDbContext>(null);

        public DbSet<UdsAppSettings> AppSettings { get; set; }
    }
}
