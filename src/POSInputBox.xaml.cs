/*
 * A modal dialog that asks for a positive whole quantity and an optional note. The constructor
 * only stores the question and the starting quantity, and Window_Loaded copies them and any preset
 * Notes into the controls once the window loads. Keystrokes that hold a non-digit are dropped
 * before they reach the box. Yes sets Result and Notes and ends ShowDialog with true only when the
 * text parses to a number above zero.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RestaurantPOS
{
    public partial class POSInputBox : Window
    {
        public int Result { get; private set; }
        public string Notes { get; set; }

        public string question;
        public int qty;
        public POSInputBox(
             string question,
             int qty)
        {
            InitializeComponent();
            ApplyFlowDirection();
            this.question = question;
            this.qty = qty;
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtTitle.Text = question;
            txtInput.Text = qty.ToString();
            txtNote.Text = Notes;
            txtInput.Focus();
            txtInput.SelectAll();
        }


        /// <summary>
        /// Mirrors the whole window when the current UI culture reads right to left; otherwise it
        /// forces left to right.
        /// </summary>
        private void ApplyFlowDirection()
        {
            var culture = CultureInfo.CurrentUICulture;
            if (culture.TextInfo.IsRightToLeft)
                this.FlowDirection = FlowDirection.RightToLeft;
            else
                this.FlowDirection = FlowDirection.LeftToRight;
        }

        /// <summary>
        /// A parsed value of zero or less leaves the dialog open and the border unchanged. Text
        /// that fails to parse, such as an empty box or a number above int.MaxValue, turns the
        /// border red and reselects the text for retyping.
        /// </summary>
        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int inputQty;
                if (int.TryParse(txtInput.Text, out inputQty))
                {
                    if(inputQty>0)
                    {
                        Result = inputQty;
                        Notes = txtNote.Text;
                        DialogResult = true;
                    }

                }
                else
                {
                    txtInput.BorderBrush = Brushes.Red;
                    txtInput.Focus();
                    txtInput.SelectAll();
                }


            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog return false, and Result stays 0.
        /// </summary>
        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// DragMove is only called while the left button is down, which it requires, so the window
        /// can be dragged by its border.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Handled is true when the typed text has any character outside 0-9, which stops that
        /// input from reaching the box.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
