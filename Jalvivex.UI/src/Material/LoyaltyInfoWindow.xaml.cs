/*
 * A WPF dialog that shows an order's loyalty details and lets the user accept or change the
 * discount to write off. Each property setter stores its value and raises a change notice for the
 * window's own bindings. Setting MaxDiscountSum also rebuilds MaxDiscountSumString. The change
 * button opens AurMaterialNumPad and keeps the entered amount no higher than MaxDiscountSum. Apply
 * returns DialogResult true with DiscountSum as chosen, and cancel zeroes DiscountSum.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.ComponentModel;

namespace Jalvivex.UI.Material
{
    /// <summary>
    /// Interaction logic for LoyaltyInfoWindow.xaml
    /// </summary>
    public partial class LoyaltyInfoWindow : Window,INotifyPropertyChanged
    {
        private decimal _orderSum;
        private decimal _customerBalance;
        private decimal _discountSum;
        private decimal _maxDiscountSum;
        private string _orderInfo;
        private string _clientInfo;
        private string _discountInfo;
        private string _maxDiscountSumString;

        public event PropertyChangedEventHandler PropertyChanged;

        public decimal OrderSum { get => _orderSum; set { this._orderSum = value; PropertyChanged.Invoke(this, new PropertyChangedEventArgs("OrderSum")); } } 
        public decimal CustomerBalance { get => _customerBalance; set { this._customerBalance = value; PropertyChanged.Invoke(this, new PropertyChangedEventArgs("CustomerBalance")); } }
        public decimal DiscountSum { get => _discountSum; set { this._discountSum = value; PropertyChanged.Invoke(this, new PropertyChangedEventArgs("DiscountSum")); } }
        /// <summary>
        /// The display string follows the limit, so callers set only the number.
        /// </summary>
        public decimal MaxDiscountSum { get => _maxDiscountSum; set { this._maxDiscountSum = value; PropertyChanged.Invoke(this, new PropertyChangedEventArgs("MaxDiscountSum")); MaxDiscountSumString = $"Можно списать {_maxDiscountSum}"; } }
        public string OrderInfo { get => _orderInfo; set { this._orderInfo = value; PropertyChanged.Invoke(this, new PropertyChangedEventArgs("OrderInfo")); } }
        public string ClientInfo { get => _clientInfo; set { this._clientInfo = value; PropertyChanged.Invoke(this, new PropertyChangedEventArgs("ClientInfo")); } }
        public string DiscountInfo { get => _discountInfo; set { this._discountInfo = value; PropertyChanged.Invoke(this, new PropertyChangedEventArgs("DiscountInfo")); } }
        public string MaxDiscountSumString { get => _maxDiscountSumString; set { this._maxDiscountSumString = value; PropertyChanged.Invoke(this, new PropertyChangedEventArgs("MaxDiscountSumString")); } }
        public string ButtonApplyTitle { get; set; } = "Принять";
        public string ButtonCancelTitle { get; set; } = "Отмена";
        public LoyaltyInfoWindow()
        {
            this.DataContext = this;
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // A cancelled dialog reports no discount.
            this.DiscountSum = 0;
            this.Close();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void btnChangeDiscount_Click(object sender, RoutedEventArgs e)
        {
            var numPad = new AurMaterialNumPad();
            // Seeded with the full allowed amount, so accepting without typing writes off the
            // maximum.
            numPad.Title = "Сумма списания";
            numPad.SumResult = this.MaxDiscountSum;
            numPad.ButtonApplyTitle = "Ок";
            // Blocks until the number pad closes.
            numPad.ShowDialog();
            // Only an accepted pad changes the discount; a cancelled pad leaves DiscountSum as it
            // was.
            if (numPad.DialogResult == true)
            {
                this.DiscountSum = numPad.SumResult;
                // The pad's MaxSum is left unset, so the cap is applied here: with a maximum of
                // 300, an entry of 500 becomes 300.
                this.DiscountSum = Math.Min(this.DiscountSum, this.MaxDiscountSum);
                lblDiscountSum.Content = DiscountSum; 
            }
        }
    }
}
