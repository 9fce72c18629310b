/*
 * Sends purchase and refund operations for receipts to the loyalty API and keeps the local receipt
 * store in step with the outcome. UdsOperationService maps a receipt into an operation request and
 * posts it with UdsHelper's headers and error check. It then writes the returned operation id into
 * the receipt and saves or deletes the receipt according to SaveTransactions; Refund uses that id.
 * UdsReceiptService maps between the receipt interface and the database entity with AutoMapper,
 * opening a new TransactDbContext for every call.
 */
using Jalvivex.Services.HTTP;
using AutoMapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using UDS.Core.DAL;
using UDS.Core.DTO;
using UDS.Core.Helpers;
using UDS.Core.Interfaces;
using UDS.Core.Models;

namespace UDS.Core.Services
{
    internal class UdsOperationService : IUdsOperationService
    {
        private string urlAPI => UdsServiceManager.AppSettings.Settings.UrlApi;

        public async Task<IUdsOperationResult> Refund(IUdsReceipt receipt)
        {
            if (receipt == null)
            {
                throw new ArgumentNullException(nameof(receipt));
            }

            // A refund equal to the receipt total is sent as 0, the value the overload defaults
            // to; otherwise the amount itself is sent. For example, with a total of 500, a refund
            // of 500 sends 0 and a refund of 200 sends 200.
            var partialAmount = receipt.RefundAmount == receipt.TotalSum ? 0M : receipt.RefundAmount;
            var operationResult = await Refund(receipt.OperationId, partialAmount);

            if (UdsServiceManager.AppSettings.Settings.SaveTransactions)
            {
                // After a partial refund the receipt is stored again with its RefundAmount; after
                // a full one it is deleted. Nothing is stored or removed when SaveTransactions is
                // off.
                if (receipt.RefundAmount != receipt.TotalSum)
                {
                    await UdsServiceManager.Receipts.Save(receipt);
                }
                else
                {
                    await UdsServiceManager.Receipts.Remove(receipt);
                }
            }

            return operationResult;
        }

        public async Task<IUdsOperationResult> Refund(long operationId, decimal partialAmount = 0)
        {
            var url = $"{urlAPI}/operations/{operationId}/refund";
            // The anonymous object's single member gives the body its partialAmount field.
            var body = new
            {
                partialAmount
            };

            var headers = UdsHelper.GetUdsHeaders();

            var response = await HTTPService.PostJSON(url, body, headers);

            // Throws before deserialization, so when a refund fails the overload above never
            // reaches its save or remove.
            UdsHelper.CheckError(response);

            var operationResult = JsonConvert.DeserializeObject<UdsOperationResult>(response.Response);

            return operationResult;
        }

        public async Task<IUdsOperationResult> CreateOperation(IUdsReceipt receipt)
        {
            if (receipt == null)
            {
                throw new ArgumentNullException(nameof(receipt));
            }

            var url = $"{urlAPI}/operations";

            // Left null without a cashier id, and JSONHelper then omits it from the body.
            var cashier = string.IsNullOrWhiteSpace(receipt.CashierId) 
                ? null 
                : new UdsOperationCashier
                {
                    ExternalId = receipt.CashierId,
                    Name = receipt.CashierName
                };

            // Points carries PointsSpent, which GetDiscount may have set to the maximum allowed
            // points.
            var receiptData = new UdsOperationReceipt
            {
                Cash = receipt.Cash,
                Number = receipt.OrderNumber,
                Points = receipt.PointsSpent,
                Total = receipt.TotalSum
            };

            // Only one of phone and code carries the value. A phone-based receipt sends its
            // DiscountCode as the participant phone with an empty code; otherwise the code is sent
            // with an empty phone.
            var operation = new UdsOperation(new UdsOperationParticipant
                        {
                            Phone = receipt.IsDiscountByPhone ? receipt.DiscountCode : ""
                        },
                        cashier,
                        receiptData);

            operation.Code = receipt.IsDiscountByPhone ? "" : receipt.DiscountCode;

            var json = JSONHelper.Serialize(operation);

            // The whole request body is logged at info level before sending.
            UdsServiceManager.Log.LogInfo(json);

            var headers = UdsHelper.GetUdsHeaders();

            IHttpResponse response = await HTTPService.PostJSON(url, json, headers);

            UdsHelper.CheckError(response);

            var operationResult = JsonConvert.DeserializeObject<UdsOperationResult>(response.Response);

            // Reached only after CheckError passes, so a failed call leaves the receipt neither
            // completed nor given an operation id.
            receipt.OperationId = operationResult.Id;
            receipt.IsCompleted = true;

            // With SaveTransactions off, the draft saved by GetDiscount is deleted once the
            // operation succeeds; otherwise the completed receipt replaces it.
            if (!UdsServiceManager.AppSettings.Settings.SaveTransactions)
            {
                await UdsServiceManager.Receipts.Remove(receipt);
            }
            else
            {
                await UdsServiceManager.Receipts.Save(receipt);
            }

            return operationResult;
        }
    }

    /// <summary>
    /// Receipt persistence. Each method opens and disposes its own context, and callers get mapped
    /// DTO copies rather than tracked entities.
    /// </summary>
    internal class UdsReceiptService : IUdsReceiptService
    {
        /// <summary>
        /// Shared by all instances and reassigned with the same configuration each time one is
        /// constructed; UdsServiceManager.Receipts constructs one on every access.
        /// </summary>
        static IMapper mapper;
        public UdsReceiptService()
        {
            var config = new MapperConfiguration(cfg =>
            {
                // Reading maps an entity to the interface but creates a DTO.UdsReceipt; writing
                // maps any implementation of the interface back to the entity.
                cfg.CreateMap<DAL.UdsReceipt, IUdsReceipt>().As<DTO.UdsReceipt>();
                cfg.CreateMap<IUdsReceipt, DAL.UdsReceipt>();
            });

            mapper = config.CreateMapper();
        }

        public async Task<IEnumerable<IUdsReceipt>> GetAll()
        {
            using (var ctx = new TransactDbContext())
            {
                var receipts = await ctx.Transactions.ToListAsync();

                // Mapped while the context is still open, inside the using block.
                return mapper.Map<List<DTO.UdsReceipt>>(receipts);
            }
        }
        public async Task Remove(IUdsReceipt receipt)
        {
            using (var ctx = new TransactDbContext())
            {
                // A receipt that is not stored is skipped, and the save then commits nothing.
                DAL.UdsReceipt curReceipt = await ctx.Transactions.FirstOrDefaultAsync(x => x.Id == receipt.Id);
                if (curReceipt != null)
                {
                    ctx.Transactions.Remove(curReceipt);
                }

                await ctx.SaveChangesAsync();
            }
        }

        public async Task<IUdsReceipt> GetReceipt(Guid Id)
        {
            using (var ctx = new TransactDbContext())
            {
                DAL.UdsReceipt receipt = await ctx.Transactions.FirstOrDefaultAsync(x => x.Id == Id);
                // When no row matches, AutoMapper maps the null source to null, so the caller gets
                // null.
                return mapper.Map<DTO.UdsReceipt>(receipt);
            }
        }

        public async Task<IUdsReceipt> GetReceiptByOrderId(string orderId)
        {
            using (var ctx = new TransactDbContext())
            {
                // Save keeps at most one receipt per non-blank OrderId, so this returns that one.
                DAL.UdsReceipt receipt = await ctx.Transactions.FirstOrDefaultAsync(x => x.OrderId == orderId);
                return mapper.Map<DTO.UdsReceipt>(receipt);
            }
        }

        public async Task Save(IUdsReceipt receipt)
        {
            using (var ctx = new TransactDbContext())
            {
                var receiptEntity = mapper.Map<DAL.UdsReceipt>(receipt);

                // Any stored receipt for the same order is deleted and committed first. For
                // example, a new draft for order A replaces A's old draft instead of adding a
                // second row. If the old draft had the same Id, the step below then inserts it
                // afresh.
                if (!string.IsNullOrWhiteSpace(receipt.OrderId))
                {
                    DAL.UdsReceipt curReceipt = await ctx.Transactions.FirstOrDefaultAsync(x => x.OrderId ==  receipt.OrderId);
                    if (curReceipt != null)
                    {
                        ctx.Transactions.Remove(curReceipt);
                        await ctx.SaveChangesAsync();
                    }
                }

                // Without an OrderId, the Id match alone decides between insert and update.
                await DbHelper.CreateOrUpdate(ctx, receiptEntity, x => x.Id == receiptEntity.Id);
            }
        }
    }
}
