using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.UDS
{
    internal static class OrderExtensions
    {
        #region Проверка на пустой чек

        /// <summary>
        /// Чек пуст если не заполнен позициями
        /// </summary>
        /// <param name="order">Заказ <see cref="IOrder"/></param>
        /// <returns>Пуст ли чек</returns>
        public static bool IsEmpty(this IOrder order) => order.Items.Count == 0;
        #endregion
    }
}
