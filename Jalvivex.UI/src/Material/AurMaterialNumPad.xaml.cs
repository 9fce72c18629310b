/*
 * A WPF dialog for entering a decimal sum with digit buttons, preset-add buttons and an optional
 * cap. Digits go into the integer part before the point, or, once the delimiter toggle is on,
 * overwrite the fractional digits one after another. SumResult holds the amount, and MaxSum above
 * zero caps it after each digit or added preset. Apply sets DialogResult to true, and cancel
 * zeroes SumResult, so a caller checks both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Jalvivex.UI.Material
{
    /// <summary>
    /// Interaction logic for AurMaterialNumPad.xaml
    /// </summary>
    public partial class AurMaterialNumPad : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private decimal _sumResult;
        /// <summary>
        /// Raises a change notice on every set, even when the value is unchanged.
        /// </summary>
        public decimal SumResult
        {
            get { return _sumResult; }
            set
            {
                _sumResult = value;
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs("SumResult"));
            }
        }

        /// <summary>
        /// Upper limit for SumResult; zero or less means no cap.
        /// </summary>
        public decimal MaxSum { get; set; }

        public bool DelimetterEnabled { get; set; }

        public string WindowTitle { get; set; } = "Ввод суммы";
        public string ButtonApplyTitle { get; set; } = "Оплатить";
        public string ButtonCancelTitle { get; set; } = "Отмена";


        public AurMaterialNumPad()
        {
            this.DataContext = this;
            Title = "Ввод суммы";
            InitializeComponent();
            txtSum.Focus();
        }
        private void btnNum_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var val = button.Tag.ToString();

            ///поиск позиции дробной части относительно конца 
            /// так как иногда дробная часть может быть .00 длиной в 3 символа, а иногда .0 длиной в 2 символа
            var fractionPosition = txtSum.Text.Length - 2;
            // In fraction mode posAfterDelimitter is the next fractional digit to overwrite. For
            // "12.00" (length 5) it starts at 3: typing 5 gives "12.50" and moves to 4, typing 7
            // gives "12.57" and reaches 5, which is the text length, so it resets to 0.
            if (isDelimitter)
            {
                if (posAfterDelimitter == 0 || posAfterDelimitter + val.Length > txtSum.Text.Length)
                {
                    // A position of 0 means no digit has been placed yet, and one past the end
                    // means the slot is invalid, so both restart at the first decimal.
                    posAfterDelimitter = fractionPosition;
                }
                txtSum.Text = txtSum.Text.Remove(posAfterDelimitter, val.Length);
                txtSum.Text = txtSum.Text.Insert(posAfterDelimitter, val);

                posAfterDelimitter = posAfterDelimitter + val.Length;
                if (posAfterDelimitter == txtSum.Text.Length)
                {
                    posAfterDelimitter = 0;
                }

            }
            else
            {
                var pointPosition = txtSum.Text.IndexOf(".");
                // Outside fraction mode each digit is inserted just before the point, growing the
                // integer part.
                txtSum.Text = txtSum.Text.Insert(pointPosition, val);
            }

            if (MaxSum>0)
            {
                SumResult = Math.Min(SumResult, MaxSum);
            }
        }
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult true is the signal callers check to accept SumResult.
            this.DialogResult = true;
            this.Close();
        }

        private void btnAddSum_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var val = decimal.Parse(button.Tag.ToString());
            // Preset buttons add their Tag value, parsed as a decimal, to the current sum.
            this.SumResult += val;
            // The same cap as for typed digits.
            if (MaxSum > 0)
            {
                SumResult = Math.Min(SumResult, MaxSum);
            }
        }

        /// <summary>
        /// Whether typed digits go into the fractional part.
        /// </summary>
        bool isDelimitter = false;
        /// <summary>
        /// Index in the text of the next fractional digit to overwrite; 0 means start again at the
        /// first decimal.
        /// </summary>
        int posAfterDelimitter = 0;



        private void btnDelimitter_Click(object sender, RoutedEventArgs e)
        {
            isDelimitter = !isDelimitter;

            if (isDelimitter)
            {
                // SetResourceReference keeps the style tied to the resource key, so the button
                // shows raised while fraction mode is on.
                btnDelimitter.SetResourceReference(StyleProperty, "MaterialDesignRaisedButton");
            }
            else
            {
                btnDelimitter.SetResourceReference(StyleProperty, "MaterialDesignFlatButton");
            }
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Zeroing the sum means a cancelled dialog yields no amount.
            this.SumResult = 0;
            this.Close();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            SumResult = 0;
            // The next fractional digit goes to the first decimal again.
            posAfterDelimitter = 0;
        }
    }
}
