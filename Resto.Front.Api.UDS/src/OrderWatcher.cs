/*
 * Watches order-change notifications and raises OnOrderDeleted with the order when a notification
 * carries an order whose status is Deleted; other changes are ignored. Completion and errors of
 * the notification stream are only logged.
 */
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.UDS
{
    public class OrderWatcher : IObserver<EntityChangedEventArgs<IOrder>>, IDisposable
    {
        private List<IPaymentItem> payments = new List<IPaymentItem>();

        /// <summary>
        /// Вызывается в случае удаления заказа
        /// </summary>
        public event EventHandler<IOrder> OnOrderDeleted;

        public OrderWatcher()
        {
        }

        public void OnCompleted() => PluginContext.Log.Error("Order completed!");

        public void OnError(Exception error) => PluginContext.Log.Error(error.ToString());

        public void OnNext(EntityChangedEventArgs<IOrder> value)
        {
            if (value.Entity.Status == OrderStatus.Deleted)
            {
                // The null-conditional invoke means a deletion passes silently when nothing is
                // subscribed.
                OnOrderDeleted?.Invoke(this, value.Entity);
            }
        }

        public void Dispose()
        {
        }
    }
}
