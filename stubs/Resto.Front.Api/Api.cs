// Stand-in of the restaurant front's plug-in API (Resto.Front.Api), which can't be had here: only
// the types and members that the UDS plug-in uses. The front itself is played by InMemoryFront.
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Editors;
using Resto.Front.Api.InMemory;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary>
    /// What the front hands the plug-in; set by the front that loads it.
    /// </summary>
    public static class PluginContext
    {
        internal static InMemoryFront Front { get; set; }

        public static FrontLog Log => Front.Log;
        public static IOperationService Operations => Front;
        public static FrontNotifications Notifications => Front.Notifications;
    }

    public interface IOperationService
    {
        IOrder GetOrderById(Guid orderId);
        ICredentials AuthenticateByPin(string pin);
        IEditSession CreateEditSession();
        void SubmitChanges(ICredentials credentials, IEditSession session);
        IEnumerable<IDiscountType> GetDiscountTypes();
        void AddNotificationMessage(string message, string source, TimeSpan? duration = null);
        void AddErrorMessage(string message, string source);
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentsSilently);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> action);
    }

    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }
        bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context);
        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager);
        void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>
    /// The licence module the real front checks before loading the plug-in; this stand-in checks none.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Attributes.JetBrains
{
    /// <summary>
    /// JetBrains' annotations also define WithInheritors (4) in this enum, so members marked in
    /// those terms elsewhere have no flag here; this stub lists only these values.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = 1,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
        /// <summary>
        /// JetBrains' UsedImplicitlyAttribute also has a constructor with no arguments and ones
        /// that take use-kind flags, and it exposes those flags too; this stub accepts only target
        /// flags, so the attribute can't be written without an argument.
        /// </summary>
        public UsedImplicitlyAttribute(ImplicitUseTargetFlags targetFlags) => TargetFlags = targetFlags;

        public ImplicitUseTargetFlags TargetFlags { get; }
    }
}

namespace Resto.Front.Api.Data.Cheques
{
    public class BillCheque
    {
        public XElement BeforeFooter { get; set; }
    }

    public class CashCheque
    {
    }

    public class ReceiptSlip
    {
        public XElement Doc { get; set; }
    }
}

namespace Resto.Front.Api.Data.Common
{
    public class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity) => Entity = entity;

        public T Entity { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public interface IOrderItem
    {
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        IReadOnlyList<IOrderItem> Items { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IUser Waiter { get; }
        IUser Cashier { get; }
        decimal FullSum { get; }
        decimal ResultSum { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IPointOfSale
    {
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentType
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IPaymentItem
    {
        Guid Id { get; }
        IPaymentType Type { get; }
    }

    public interface IDiscountType
    {
        string Name { get; }
        bool DiscountByFlexibleSum { get; }
    }

    public interface IPaymentDataContext
    {
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.View
{
    public class ExtendedInputDialogSettings
    {
        public bool EnableNumericString { get; set; }
        public string TabTitleNumericString { get; set; }
        public bool EnableCardSlider { get; set; }
        public bool EnablePhone { get; set; }
        public string TabTitlePhone { get; set; }
    }

    public interface IInputDialogResult
    {
    }

    public class StringInputDialogResult : IInputDialogResult
    {
        public string Result { get; set; }
    }

    public class BarcodeInputDialogResult : IInputDialogResult
    {
        public string Barcode { get; set; }
    }

    public class CardInputDialogResult : IInputDialogResult
    {
        public string Track2 { get; set; }
    }

    public class PhoneInputDialogResult : IInputDialogResult
    {
        public string PhoneNumber { get; set; }
    }
}

namespace Resto.Front.Api.Editors
{
    public interface IEditSession
    {
        void ChangePaymentItemSum(decimal sum, decimal minSum, decimal maxSum, IPaymentItem paymentItem, IOrder order);
        void AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, IOrder order);
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message)
        {
        }
    }

    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message)
        {
        }
    }
}

namespace Resto.Front.Api.OperationContexts
{
    public interface INavigatingToPaymentScreenOperationContext
    {
    }

    public class PaymentScreenUpdatedContext
    {
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        void ChangeProgressBarMessage(string message);
        IInputDialogResult ShowExtendedInputDialog(string title, string subtitle, ExtendedInputDialogSettings settings);
        bool ShowYesNoPopup(string title, string message);
    }

    public interface IReceiptPrinter
    {
        void Print(ReceiptSlip slip);
    }
}
