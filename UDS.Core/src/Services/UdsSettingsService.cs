/*
 * Keeps the current settings in a static field and persists them as a single row in the settings
 * database. The constructor loads the stored row once, so Settings is filled before other services
 * read it. SaveSettings replaces the stored row and then the cached value, and GetSettings reloads
 * the cache from the database.
 */
using Jalvivex.Infrastructure.Singleton;
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using UDS.Core.DAL;
using UDS.Core.DTO;
using UDS.Core.Interfaces;

namespace UDS.Core.Services
{
    internal class UdsSettingsService : Singleton<UdsSettingsService>,
        IUdsSettingsService
    {
        static IMapper mapper;
        /// <summary>
        /// Starts as an empty entity until GetSettings replaces it with a DTO copy of the stored
        /// row or with fresh defaults.
        /// </summary>
        private static IUdsAppSettings _settings = new DAL.UdsAppSettings();
        public UdsSettingsService()
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<DAL.UdsAppSettings, IUdsAppSettings>().As<DTO.UdsAppSettings>();
                cfg.CreateMap<IUdsAppSettings, DAL.UdsAppSettings>();
            });

            mapper = config.CreateMapper();

            // Waits synchronously, on a pool thread so that a caller's UI context is not needed to
            // finish. A database error here surfaces while the singleton is being constructed.
            Task.Run(() => this.GetSettings()).Wait();
        }

        public IUdsAppSettings Settings => _settings;
        public async Task SaveSettings(IUdsAppSettings settings)
        {
            DAL.UdsAppSettings entity = mapper.Map<DAL.UdsAppSettings>(settings);

            using (var ctx = new SettingsDbContext())
            {
                // Every existing row is deleted before the new one is added, so the table holds a
                // single row after the save.
                foreach (DAL.UdsAppSettings appSettings in ctx.AppSettings)
                {
                    ctx.AppSettings.Remove(appSettings);
                }
                ctx.AppSettings.Add(entity);

                await ctx.SaveChangesAsync();
                // The cache changes only after the save succeeds, and it holds the caller's own
                // instance, so later edits to that object show through Settings.
                _settings = settings;
            }
        }

        public async Task<IUdsAppSettings> GetSettings()
        {
            using (var ctx = new SettingsDbContext())
            {
                DAL.UdsAppSettings entity = await ctx.AppSettings.FirstOrDefaultAsync();
                // An empty table yields a DTO with its initializer defaults, for example IsLogging
                // true, SaveTransactions true and 60 days of storage.
                _settings = entity == null ? new DTO.UdsAppSettings() : mapper.Map<DTO.UdsAppSettings>(entity);
                return _settings;
            }
        }
    }
}
