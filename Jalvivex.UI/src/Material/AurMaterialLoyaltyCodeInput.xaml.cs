/*
 * A WPF dialog that takes a client identifier either as a free-form code or as a phone number,
 * with two toggle buttons choosing the mode. In phone mode the FormattedClientCode setter strips a
 * typed country prefix, drops a leading 7 or 8 on first entry, removes non-digits and keeps at
 * most 10 digits in ClientCode. The getter renders those digits as a masked number after
 * CountryCode. The window is its own DataContext, so its bindings read these properties directly.
 * On apply in phone mode CountryCode is prepended to ClientCode, which holds the result once the
 * window closes.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Jalvivex.UI.Material
{
    /// <summary>
    /// Interaction logic for AurMaterialLoyaltyCodeInput.xaml
    /// </summary>
    public partial class AurMaterialLoyaltyCodeInput : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public string ClientCode { get; set; }
        public string WindowTitle { get; set; } = "Идентификация клиента";
        public string ButtonApplyTitle { get; set; } = "Принять";
        public string ButtonCancelTitle { get; set; } = "Отмена";

        /// <summary>
        /// Prefix shown before the digits in phone mode; its characters also drive the
        /// prefix-stripping patterns in the setter.
        /// </summary>
        public string CountryCode { get; set; } = "+7";
        /// <summary>
        /// Each character here is removed from the front of the first input while ClientCode is
        /// still empty.
        /// </summary>
        public string FirstCharExcluded { get; set; } = "78";
        public CodeInputKind CodeInputType{get;set;}

        /// <summary>
        /// Client Code
        /// </summary>
        public string FormattedClientCode
        {
            get
            {
                // In phone mode the digits fill the mask step by step: "9161234" (7 chars) gives
                // "+7(916)12-34" and "9161234567" gives "+7(916)12-345-67".
                switch (CodeInputType)
                {
                    case CodeInputKind.Code:
                        return ClientCode;
                    case CodeInputKind.Phone:
                        if (string.IsNullOrWhiteSpace(ClientCode))
                        {
                            // With nothing typed yet, only the country code is shown.
                            return CountryCode;
                        }

                        switch (ClientCode.Length)
                        {
                            case 1:
                                // Short inputs are padded with underscores inside the brackets,
                                // e.g. "9" becomes "+7(9__)".
                                return CountryCode + $"({ClientCode}__)";
                            case 2:
                                return CountryCode + $"({ClientCode}_)";
                            case 3:
                                return CountryCode + $"({ClientCode})";
                            case 4:
                            case 5:
                                return CountryCode + $"({ClientCode.Substring(0, 3)}){ClientCode.Substring(3)}";
                            case 6:
                            case 7:
                            case 8:
                                return CountryCode + $"({ClientCode.Substring(0, 3)}){ClientCode.Substring(3, 2)}-{ClientCode.Substring(5)}";
                            case 9:
                            case 10:
                                return CountryCode + $"({ClientCode.Substring(0, 3)}){ClientCode.Substring(3, 2)}-{ClientCode.Substring(5, 3)}-{ClientCode.Substring(8)}";
                            default:
                                // Lengths past 10 are not masked; the setter never stores more
                                // than 10 digits in phone mode.
                                return CountryCode + ClientCode;
                        }
                    default:
                        return ClientCode;
                }
            }
            set
            {
                if (this.CodeInputType == CodeInputKind.Phone)
                {
                    if (!string.IsNullOrWhiteSpace(CountryCode))
                    {
                        // Removes a leading run of CountryCode.Length characters taken from
                        // CountryCode's characters (plus braces), e.g. "+79161234567" becomes
                        // "9161234567".
                        value = Regex.Replace(value, $@"^[{{{CountryCode}}}]{{{CountryCode.Length}}}", "");
                    }


                    // Only on the first entry, so a 7 or 8 typed later inside the number is kept;
                    // "89161234567" becomes "9161234567".
                    if (string.IsNullOrWhiteSpace(ClientCode) && value.Length > 0 && !string.IsNullOrWhiteSpace(FirstCharExcluded))
                    {
                        foreach (var c in FirstCharExcluded)
                        {
                            if (value[0] == c)
                            {
                                value = value.Remove(0, 1);
                                if (string.IsNullOrWhiteSpace(value))
                                {
                                    // Stops before value[0] is read on an empty string, which
                                    // would throw.
                                    break;
                                }
                            }
                        }
                    }


                    // после каждого набора заменяем только код страны который был в начале строки
                    value = Regex.Replace(value, @"^[{" + CountryCode + "}]", "");
                    //  заменяем все кроме цифр
                    value = Regex.Replace(value, @"[^0-9]*", "");
                    // если длина введеных символов больше допустимой ( 10  минус код страны)то обрезаем лишнее до 10 символов
                    if (value.Length > 10)
                    {
                        value = value.Substring(0, 10);
                    }


                }

                // In code mode the value is stored as given; in phone mode only the cleaned digits
                // are kept.
                this.ClientCode = value;
                // Only FormattedClientCode is announced, so the bound text is redrawn with the
                // mask after every edit.
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs("FormattedClientCode"));
            }
        }
        
        public AurMaterialLoyaltyCodeInput()
        {
            try
            {
                // Set before InitializeComponent so the XAML bindings resolve against this window.
                this.DataContext = this;
                Title = "Ввод суммы";
                InitializeComponent();
                txtClientCode.Focus();
                // Highlights the code-mode button, matching the default CodeInputType of Code.
                btnByCode.Style = (Style)this.FindResource("MaterialDesignRaisedButton");
            }
            catch (Exception ex)
            {
                // Any failure while building the window is shown to the user instead of
                // propagating.
                MessageBox.Show(ex.Message);
            }
            
           
        }

        private void btnNum_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var val = button.Tag.ToString();
            // Appends the button's Tag text to the end of the input, so digit buttons act like
            // typing at the end.
            txtClientCode.Text = txtClientCode.Text.Insert(txtClientCode.Text.Length, val);
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            if (CodeInputType == CodeInputKind.Phone && !string.IsNullOrEmpty(ClientCode))
            {
                // The result handed back includes the country code, e.g. "+79161234567"; with no
                // digits typed it stays empty, as after cancel.
                ClientCode = CountryCode + ClientCode;
            }
            // DialogResult is not set here or on cancel; callers tell the two apart by ClientCode.
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the text before closing leaves no typed value behind after a cancel.
            txtClientCode.Text = "";
            this.Close();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txtClientCode.Text = "";
         }

        private void btnByCode_Click(object sender, RoutedEventArgs e)
        {
            // The text is cleared before the mode changes, so input from one mode is not carried
            // into the other.
            this.txtClientCode.Text = "";
            this.CodeInputType = CodeInputKind.Code;
            // The raised style marks the active mode and the flat style the inactive one.
            this.btnByCode.Style = (Style)this.FindResource("MaterialDesignRaisedButton");
            this.btnByPhone.Style = (Style)this.FindResource("MaterialDesignFlatButton");
        }
        private void btnByPhone_Click(object sender, RoutedEventArgs e)
        {
            this.txtClientCode.Text = "";
            this.CodeInputType = CodeInputKind.Phone;
            this.btnByPhone.Style = (Style)this.FindResource("MaterialDesignRaisedButton");
            this.btnByCode.Style = (Style)this.FindResource("MaterialDesignFlatButton");
        }
    }

    /// <summary>
    /// Code is 0, so a new dialog starts in code mode.
    /// </summary>
    public enum CodeInputKind
    {
        Code = 0,
        Phone = 1
    }
}
