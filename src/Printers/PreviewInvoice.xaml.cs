/*
 * A checkout confirmation window. It shows the total and a padded order number and offers cash or
 * card unless the payment type is "Pay Later". On Finalize it writes the print, payment and table
 * choices into static fields of POSControl and PayLaterControl, then closes with DialogResult
 * true. Cancel closes without changing any of them.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace RestaurantPOS
{
   public partial class PreviewInvoice : Window
    {
        public bool Result { get; private set; }
        public string PaymentType { get; private set; }
        public string TotalAmount { get; private set; }
       
        public int orderNumber { get; set; }
        public int tableNumber { get; set; }

        public PreviewInvoice(string paymentType, string totalAmount,int _orderNumber,int tableNo=0)
        {
            InitializeComponent();
            ApplyFlowDirection();
            PaymentType = paymentType;
            TotalAmount = totalAmount;
            orderNumber = _orderNumber;
            tableNumber = tableNo;
        }
        private void ApplyFlowDirection()
        {
            var culture = CultureInfo.CurrentUICulture;
            if (culture.TextInfo.IsRightToLeft)
                this.FlowDirection = FlowDirection.RightToLeft;
            else
                this.FlowDirection = FlowDirection.LeftToRight;
        }

        private  void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Shrinks the window by StackTable's rendered height. The ActualHeight values are set
            // because layout has run by the time Loaded fires.
            this.Height = this.ActualHeight - StackTable.ActualHeight;
            // The English literal passed in is matched here, while the title gets the localized
            // label.
            if (PaymentType == "Pay Later")
            {

                strTitle.Text += $" {RestaurantPOS.Resources.Strings.StrPayLater}";
                rdCash.IsChecked = false;
                rdCard.IsChecked = false ;
                rdCash.IsEnabled = false;
                rdCard.IsEnabled = false;
                StackFOP.Visibility = Visibility.Hidden;
            }
            txtTotal.Text =  TotalAmount.ToString();
            // Pads to four digits, so 42 shows as "0042"; numbers of five or more digits show in
            // full.
            txtOrderNumber.Text = $"{RestaurantPOS.Resources.Strings.StrOrderNumber}:\n{orderNumber.ToString("0000")}";


            // Unchecks ChkBookTable when this order is the one stored in
            // POSControl.dineIn_OrderNo.
            if(POSControl.dineIn_OrderNo == orderNumber)
            {
                ChkBookTable.IsChecked = false;
            }


        }

        private void btnFinalize_Click(object sender, RoutedEventArgs e)
        {
            // The same print choice goes to both controls' PrintInv.
            POSControl.PrintInv = chkPrintInvoice.IsChecked == true ? true : false;
            PayLaterControl.PrintInv = chkPrintInvoice.IsChecked == true ? true : false;
            if (PaymentType == "Pay Later")
            {
                // PaymentMethod holds the localized label and PaymentMethod_En a fixed English
                // value.
                POSControl.PaymentMethod = RestaurantPOS.Resources.Strings.StrPayLater;
                POSControl.PaymentMethod_En = "Pay Later";
            }
            else
            {
                // Card is chosen whenever Cash is not checked, including when neither button is
                // checked.
                POSControl.PaymentMethod = rdCash.IsChecked == true ? RestaurantPOS.Resources.Strings.StrCash: RestaurantPOS.Resources.Strings.StrCard;
                POSControl.PaymentMethod_En = rdCash.IsChecked == true ? "Cash" : "Card";
            }
            POSControl.bookTable = ChkBookTable.IsChecked == true ? true : false;
            Result = true;
            this.DialogResult = true;
        }

        /// <summary>
        /// Result stays false and ShowDialog returns false.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
