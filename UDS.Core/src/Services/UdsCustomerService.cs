/*
 * Looks up a loyalty customer by discount code or phone and turns the answer into a stored receipt
 * draft. GetDiscount calls GetCustomer, copies the customer's discount figures and the order
 * details into a new receipt, and saves it through the receipt service; CreateOperation later
 * submits such a receipt. A phone number unknown to the API yields a locally built customer
 * instead of an error.
 */
using Jalvivex.Services.HTTP;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UDS.Core.DTO;
using UDS.Core.Helpers;
using UDS.Core.Interfaces;
using UDS.Core.Models;

namespace UDS.Core.Services
{
    internal class UdsCustomerService : IUdsCustomerService
    {
        /// <summary>
        /// Read on every use, so a changed API address applies to the next request.
        /// </summary>
        private string urlAPI => UdsServiceManager.AppSettings.Settings.UrlApi;

        public async Task<IUdsCustomer> GetCustomer(string discountCode, decimal receiptSum, bool byPhone = false, bool exchangeCode = false)
        {
            // The value goes under the phone key or the code key, depending on byPhone.
            // exchangeCode is sent as lower-case true or false, and total is the receipt sum.
            var args = new Dictionary<string, object>()
            {
                [byPhone ? "phone" : "code"] = discountCode,
                ["exchangeCode"] = exchangeCode.ToString().ToLower(),
                ["total"] = receiptSum
            };

            var url = urlAPI + $"/customers/find?{HTTPService.GetUrlQuery(args)}";

            var headers = UdsHelper.GetUdsHeaders();

            var httpResponse = await HTTPService.Get(url, headers);

            // Only for a phone lookup, a 404 means an unregistered customer. The nested objects
            // are built by hand through the same constructors Json.NET uses, the phone becomes the
            // display name and the purchase total is the receipt sum. Uid, code and the discount
            // figures are left as constructed.
            if (byPhone && httpResponse.StatusCode == 404)
            {
                UdsServiceManager.Log.LogInfo("Пользователь с номером телефона " + discountCode + " не зарегистрирован! Создаем нового пользователя...");
                var newUser = new UdsCustomer(new UdsUser(new UdsParticipant(new UdsMembershipTier(new UdsConditions(new UdsTotalCashSpent())))), new UdsPurchase());
                newUser.User.DisplayName = discountCode;
                newUser.Purchase.Total = receiptSum;

                return newUser;
            }

            // A 404 for a code lookup, like any other non-200 status, throws here.
            UdsHelper.CheckError(httpResponse);

            var udsCustomer = JsonConvert.DeserializeObject<UdsCustomer>(httpResponse.Response);

            return udsCustomer;
        }

        public async Task<IUdsDiscountRequestResult> GetDiscount(IUdsDiscountRequest discountRequest, bool exchangeCode = false)
        {
            // byPhone is passed through, so a phone lookup for an unknown number still yields a
            // result here.
            var udsCustomer = await this.GetCustomer(discountRequest.DiscountCode, discountRequest.OrderAmount, discountRequest.ByPhone, exchangeCode);

            // DiscountCode prefers the code returned by the API and falls back to what was
            // entered, while ClientCode always keeps the entered value. PointsSpent is the maximum
            // allowed points only when ApplyMaxDiscount is on; otherwise it is 0.
            var discountResult = new UdsDiscountRequestResult
            {
                Customer = udsCustomer,
                Receipt = new UdsReceipt
                {
                    TotalSum = discountRequest.OrderAmount,
                    CustomerId = udsCustomer.User.Uid,
                    DiscountPercent = udsCustomer.Purchase.DiscountPercent,
                    DiscountPercentAmount = udsCustomer.Purchase.DiscountAmount,
                    MaxPoints = udsCustomer.Purchase.MaxPoints,
                    IsDiscountByPhone = discountRequest.ByPhone,
                    CashierId = discountRequest.CashierId,
                    CashierName = discountRequest.CashierName,
                    DiscountCode = string.IsNullOrWhiteSpace(udsCustomer.Code) ? discountRequest.DiscountCode : udsCustomer.Code,
                    OrderId = discountRequest.OrderId,
                    OrderNumber = discountRequest.OrderNumber,
                    PointsSpent = UdsServiceManager.AppSettings.Settings.ApplyMaxDiscount ? udsCustomer.Purchase.MaxPoints : 0M,
                    ClientCode = discountRequest.DiscountCode
                }
            };

            // Saved whatever SaveTransactions says. Save first deletes any stored receipt with the
            // same OrderId, so repeating the request for one order keeps only the latest draft.
            await UdsServiceManager.Receipts.Save(discountResult.Receipt);

            return discountResult;
        }
    }
}
