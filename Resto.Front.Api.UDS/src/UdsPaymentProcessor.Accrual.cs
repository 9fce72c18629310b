using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using System;
using UDS.Core.Services;

namespace Resto.Front.Api.UDS
{
    public sealed partial class UdsPaymentProcessor
    {
        /// <summary>
        /// With AutoAccrual on, registers the purchase of a customer found by phone, whose receipt is
        /// not completed and whose order holds no UDS payment, with no points spent, so that the
        /// customer's points are accrued. A failure is logged, not thrown: the cheque still prints.
        /// </summary>
        private void AccrualUDSByPhone(IOrder order, IViewManager viewManager)
        {
            if (!_cfg.AutoAccrual)
            {
                return;
            }

            try
            {
                var receipt = UdsServiceManager.Receipts.GetReceiptByOrderId(order.Id.ToString()).Result;
                if (receipt == null || !receipt.IsDiscountByPhone || receipt.IsCompleted || isUDSTransactCommit(order, receipt))
                {
                    return;
                }

                viewManager?.ChangeProgressBarMessage("Начисление баллов UDS. Пожалуйста подождите...");
                receipt.PointsSpent = 0;
                var result = UdsServiceManager.Operations.CreateOperation(receipt).Result;
                PluginContext.Log.Info($"Начислено баллов UDS: {result.AccruedPoints}, заказ {order.Number}");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("[AccrualUDSByPhone]: " + UDSHelper.GetErrorMessage(ex));
            }
        }
    }
}
