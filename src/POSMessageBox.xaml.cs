/*
 * A Yes/No confirmation window. The message is stored by the constructor, shown once the window
 * loads and mirrored for right-to-left UI cultures. Yes sets Result and the ShowDialog return to
 * true; No closes with both false.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace RestaurantPOS
{
    public partial class POSMessageBox : Window
    {
        public bool Result { get; private set; }
        public string Message { get; private set; }
        public POSMessageBox(string _Message)
        {
            InitializeComponent();
            Message = _Message;
        }

        private  void Window_Loaded(object sender, RoutedEventArgs e)
        {
             txtMessage.Text = Message;
             if (System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
             {
                txtMessage.FlowDirection = FlowDirection.RightToLeft;
             } 
        
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            this.DialogResult = true;
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
