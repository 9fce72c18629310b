// The in-memory front: plays the front program's part around the plug-in for the tests and the
// start (orders, users, payment and discount types, edit sessions, registrations, notifications, a
// view manager and a receipt printer). It grants and fakes no licence.
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Resto.Front.Api.InMemory
{
    public class User : IUser, ICredentials
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Pin { get; set; }
    }

    public class OrderItem : IOrderItem
    {
        public string Name { get; set; }
        public decimal Sum { get; set; }
    }

    public class PaymentType : IPaymentType
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public string PaymentSystemKey { get; set; }
    }

    public class DiscountType : IDiscountType
    {
        public string Name { get; set; }
        public bool DiscountByFlexibleSum { get; set; }
    }

    public class PaymentItem : IPaymentItem
    {
        public Guid Id { get; } = Guid.NewGuid();
        public IPaymentType Type { get; set; }
        public decimal Sum { get; set; }
        public decimal MinSum { get; set; }
        public decimal MaxSum { get; set; } = decimal.MaxValue;
    }

    public class Order : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public List<OrderItem> Items { get; } = new List<OrderItem>();
        public List<PaymentItem> Payments { get; } = new List<PaymentItem>();
        public Dictionary<IDiscountType, decimal> Discounts { get; } = new Dictionary<IDiscountType, decimal>();
        public IUser Waiter { get; set; }
        public IUser Cashier { get; set; }
        public decimal FullSum => Items.Sum(x => x.Sum);
        public decimal ResultSum => FullSum - Discounts.Values.Sum();
        IReadOnlyList<IOrderItem> IOrder.Items => Items;
        IReadOnlyList<IPaymentItem> IOrder.Payments => Payments;
    }

    public class DeliveryOrder : Order, IDeliveryOrder
    {
    }

    /// <summary>
    /// Keeps the changes and applies them to the orders on SubmitChanges.
    /// </summary>
    public class EditSession : IEditSession
    {
        internal List<Action> Changes { get; } = new List<Action>();

        public void ChangePaymentItemSum(decimal sum, decimal minSum, decimal maxSum, IPaymentItem paymentItem, IOrder order)
        {
            Changes.Add(() =>
            {
                var item = (PaymentItem)paymentItem;
                (item.MinSum, item.MaxSum) = (minSum, maxSum);
                InMemoryFront.SetPaymentSum(item, sum);
            });
        }

        public void AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, IOrder order)
        {
            Changes.Add(() => ((Order)order).Discounts[discountType] = sum);
        }
    }

    public class FrontLog
    {
        private readonly Action<string> _output;

        internal FrontLog(Action<string> output) => _output = output;

        public List<string> Lines { get; } = new List<string>();

        public void Info(string message) => Write("INFO " + message);
        public void Warn(string message) => Write("WARN " + message);
        public void Error(string message) => Write("ERROR " + message);

        private void Write(string line)
        {
            Lines.Add(line);
            _output(line);
        }
    }

    public sealed class Registration : IDisposable
    {
        private Action _release;

        public Registration(Action release) => _release = release;

        public void Dispose()
        {
            _release?.Invoke();
            _release = null;
        }
    }

    /// <summary>
    /// A notification the front raises; what a subscriber throws reaches the front.
    /// </summary>
    public sealed class Notification<T> : IObservable<T>
    {
        private readonly List<IObserver<T>> _observers = new List<IObserver<T>>();

        public IDisposable Subscribe(IObserver<T> observer)
        {
            _observers.Add(observer);
            return new Registration(() => _observers.Remove(observer));
        }

        internal void Raise(T value)
        {
            foreach (var observer in _observers.ToArray())
            {
                observer.OnNext(value);
            }
        }
    }

    /// <summary>
    /// A cheque printing notification: the front prints what the handlers hand back.
    /// </summary>
    public sealed class ChequeNotification<TCheque> where TCheque : class
    {
        private readonly List<Func<Guid, TCheque>> _handlers = new List<Func<Guid, TCheque>>();

        public IDisposable Subscribe(Func<Guid, TCheque> handler)
        {
            _handlers.Add(handler);
            return new Registration(() => _handlers.Remove(handler));
        }

        internal List<TCheque> Raise(Guid orderId) => _handlers.ToArray().Select(x => x(orderId)).Where(x => x != null).ToList();
    }

    public class FrontNotifications
    {
        public Notification<(IOrder order, Guid reasonId, IUser user)> OrderStorned { get; } = new Notification<(IOrder, Guid, IUser)>();
        public ChequeNotification<CashCheque> CashChequePrinting { get; } = new ChequeNotification<CashCheque>();
        public Notification<(IOrder, IUser, IOperationService, IViewManager)> BeforeOrderBill { get; } = new Notification<(IOrder, IUser, IOperationService, IViewManager)>();
        public ChequeNotification<BillCheque> BillChequePrinting { get; } = new ChequeNotification<BillCheque>();
        public Notification<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)> NavigatingToPaymentScreen { get; } =
            new Notification<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)>();
        public Notification<(PaymentScreenUpdatedContext, IViewManager)> PaymentScreenUpdated { get; } = new Notification<(PaymentScreenUpdatedContext, IViewManager)>();
        public Notification<EntityChangedEventArgs<IOrder>> OrderChanged { get; } = new Notification<EntityChangedEventArgs<IOrder>>();
    }

    /// <summary>
    /// The caller sets the answers (the input dialog's result, yes/no) and reads the progress messages.
    /// </summary>
    public class FrontViewManager : IViewManager
    {
        private readonly Action<string> _output;

        internal FrontViewManager(Action<string> output) => _output = output;

        public IInputDialogResult InputDialogResult { get; set; }
        public Func<string, bool> AnswerYesNo { get; set; } = question => false;
        public List<string> ProgressMessages { get; } = new List<string>();

        public void ChangeProgressBarMessage(string message)
        {
            ProgressMessages.Add(message);
            _output("progress: " + message);
        }

        public IInputDialogResult ShowExtendedInputDialog(string title, string subtitle, ExtendedInputDialogSettings settings)
        {
            _output($"dialog: {title}");
            return InputDialogResult;
        }

        public bool ShowYesNoPopup(string title, string message)
        {
            _output($"question: {title}: {message}");
            return AnswerYesNo(message);
        }
    }

    public class ReceiptPrinter : IReceiptPrinter
    {
        private readonly Action<string> _output;

        internal ReceiptPrinter(Action<string> output) => _output = output;

        public List<XElement> Slips { get; } = new List<XElement>();

        public void Print(ReceiptSlip slip)
        {
            Slips.Add(slip.Doc);
            _output("slip:\n" + slip.Doc);
        }
    }

    public class InMemoryFront : IOperationService
    {
        public InMemoryFront()
        {
            Log = new FrontLog(Show);
            ViewManager = new FrontViewManager(Show);
            Printer = new ReceiptPrinter(Show);
            PluginContext.Front = this;
        }

        /// <summary>
        /// Where the front shows what the cashier would see.
        /// </summary>
        public Action<string> Output { get; set; }
        public FrontLog Log { get; }
        public FrontNotifications Notifications { get; } = new FrontNotifications();
        public FrontViewManager ViewManager { get; }
        public ReceiptPrinter Printer { get; }
        public User Cashier { get; set; }
        public List<User> Users { get; } = new List<User>();
        public List<Order> Orders { get; } = new List<Order>();
        public List<PaymentType> PaymentTypes { get; } = new List<PaymentType>();
        public List<DiscountType> DiscountTypes { get; } = new List<DiscountType>();
        public List<string> Messages { get; } = new List<string>();
        public List<string> Errors { get; } = new List<string>();
        public Dictionary<string, IPaymentProcessor> PaymentSystems { get; } = new Dictionary<string, IPaymentProcessor>();
        public Dictionary<string, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)>> MenuButtons { get; } =
            new Dictionary<string, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)>>();

        private void Show(string line) => Output?.Invoke(line);

        private IPaymentProcessor Processor(IPaymentType type) => PaymentSystems[((PaymentType)type).PaymentSystemKey];

        #region IOperationService

        public IOrder GetOrderById(Guid orderId) => Orders.First(x => x.Id == orderId);

        public ICredentials AuthenticateByPin(string pin) =>
            Users.FirstOrDefault(x => x.Pin == pin) ?? throw new AuthenticationException("Unknown PIN");

        public IEditSession CreateEditSession() => new EditSession();

        public void SubmitChanges(ICredentials credentials, IEditSession session)
        {
            if (!Users.Contains(credentials as User))
            {
                throw new AuthenticationException("Not authenticated");
            }
            ((EditSession)session).Changes.ForEach(x => x());
        }

        public IEnumerable<IDiscountType> GetDiscountTypes() => DiscountTypes;

        public void AddNotificationMessage(string message, string source, TimeSpan? duration = null)
        {
            Messages.Add(message);
            Show($"notification [{source}]: {message}");
        }

        public void AddErrorMessage(string message, string source)
        {
            Errors.Add(message);
            Show($"error [{source}]: {message}");
        }

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentsSilently)
        {
            PaymentSystems.Add(paymentProcessor.PaymentSystemKey, paymentProcessor);
            return new Registration(() => PaymentSystems.Remove(paymentProcessor.PaymentSystemKey));
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> action)
        {
            MenuButtons.Add(caption, action);
            return new Registration(() => MenuButtons.Remove(caption));
        }

        #endregion

        #region What the front does

        public Order CreateOrder(int number, decimal sum, bool delivery = false)
        {
            var order = delivery ? new DeliveryOrder() : new Order();
            order.Number = number;
            order.Waiter = order.Cashier = Cashier;
            order.Items.Add(new OrderItem { Name = "Item", Sum = sum });
            Orders.Add(order);
            Notifications.OrderChanged.Raise(new EntityChangedEventArgs<IOrder>(order));
            return order;
        }

        public BillCheque PrintBill(Order order)
        {
            Notifications.BeforeOrderBill.Raise((order, Cashier, this, ViewManager));
            var cheque = Notifications.BillChequePrinting.Raise(order.Id).FirstOrDefault();
            order.Status = OrderStatus.Bill;
            return cheque;
        }

        public void CollectData(Order order, PaymentType type)
        {
            Notifications.NavigatingToPaymentScreen.Raise((order, null, this, ViewManager, null));
            Processor(type).CollectData(order.Id, type.Id, Cashier, Printer, ViewManager, null);
        }

        public PaymentItem AddPayment(Order order, PaymentType type)
        {
            var item = new PaymentItem { Type = type };
            order.Payments.Add(item);
            try
            {
                Processor(type).OnPaymentAdded(order, item, Cashier, this, Printer, ViewManager, null);
            }
            catch (PaymentActionFailedException)
            {
                // A refused payment does not stay in the order.
                order.Payments.Remove(item);
                throw;
            }
            Notifications.PaymentScreenUpdated.Raise((new PaymentScreenUpdatedContext(), ViewManager));
            return item;
        }

        /// <summary>
        /// The cashier's sum for a payment item, within the bounds set for it.
        /// </summary>
        public static void SetPaymentSum(PaymentItem item, decimal sum)
        {
            if (sum < item.MinSum || sum > item.MaxSum)
            {
                throw new InvalidOperationException($"The sum of {item.Type.Name} must lie between {item.MinSum} and {item.MaxSum}");
            }
            item.Sum = sum;
        }

        public void Pay(Order order, PaymentItem item)
        {
            Processor(item.Type).Pay(item.Sum, order, item, Guid.NewGuid(), null, Cashier, this, Printer, ViewManager, null);
        }

        public void ReturnPayment(Order order, PaymentItem item)
        {
            Processor(item.Type).ReturnPayment(item.Sum, order.Id, item.Type.Id, Guid.NewGuid(), null, Cashier, Printer, ViewManager, null);
            order.Payments.Remove(item);
        }

        public void EmergencyCancelPayment(Order order, PaymentItem item)
        {
            Processor(item.Type).EmergencyCancelPayment(item.Sum, order.Id, item.Type.Id, Guid.NewGuid(), null, Cashier, Printer, ViewManager, null);
            order.Payments.Remove(item);
        }

        public List<CashCheque> CloseOrder(Order order)
        {
            var cheques = Notifications.CashChequePrinting.Raise(order.Id);
            order.Status = OrderStatus.Closed;
            Notifications.OrderChanged.Raise(new EntityChangedEventArgs<IOrder>(order));
            return cheques;
        }

        public void Storno(Order order) => Notifications.OrderStorned.Raise((order, Guid.NewGuid(), Cashier));

        public void DeleteOrder(Order order)
        {
            order.Status = OrderStatus.Deleted;
            Notifications.OrderChanged.Raise(new EntityChangedEventArgs<IOrder>(order));
        }

        #endregion
    }
}
