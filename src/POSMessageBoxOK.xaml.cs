/*
 * An OK-only message window reached through the static Show. Show reuses one instance while it is
 * loaded and creates a new one otherwise. ShowDialog writes the text, mirrors it for right-to-left
 * cultures and blocks until OK closes the window; any exception is reported through the standard
 * MessageBox and gives false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace RestaurantPOS
{
    public partial class POSMessageBoxOK : Window
    {

        public POSMessageBoxOK()
        {            
            InitializeComponent();
            
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
             this.Close();
        }
        // Instancing 
        private static POSMessageBoxOK _instance;
        public static POSMessageBoxOK Instance
        {
            get
            {
                // A closed window cannot be shown again, so once IsLoaded turns false a fresh
                // window replaces the stored one.
                if (_instance == null || !_instance.IsLoaded)
                {
                    _instance = new POSMessageBoxOK();
                }
                return _instance;
            }
        }

        public static bool? Show(string message)
        {
            return Instance.ShowDialog(message);
        }

        /// <summary>
        /// Hides Window.ShowDialog behind a version that takes the message, and only Show calls it.
        /// </summary>
        private new bool? ShowDialog(string message)
        {
            try
            {

                txtMessage.Text = message;
                if (System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                {
                    txtMessage.FlowDirection = FlowDirection.RightToLeft;
                }
                return base.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error reading the database", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
    }

}
