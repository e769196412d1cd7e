/*
 * Dialog for moving an order to a different table number, where Id is the order being moved. Input
 * is limited to digits as it is typed. OK then checks the number against the table count and
 * against tables that are already occupied. If both checks pass, it writes the new TableNumber to
 * the Orders row. CloseRequested tells the host the outcome: true only after a successful update,
 * false on cancel. On an error the dialog stays open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;
using System.Data.SQLite;

namespace RestaurantPOS
{
    public partial class InputMessageBox : UserControl, IDialog
    {
        public int ResultNumber { get; private set; }

        public event Action<bool?> CloseRequested;
        public int Id { get; set; }
        public int OldTable { get; set; }

        public InputMessageBox(int? defaultValue = null)
        {
            InitializeComponent();

            if (defaultValue.HasValue)
            {
                NumberInput.Text = defaultValue.Value.ToString();
            }

            this.Loaded += (s, e) => {
                NumberInput.Focus();
            };

            // SelectAll runs before the control is shown, so typing replaces a given default.
            // Focus is set later, in Loaded, once the element can take it.
            NumberInput.SelectAll();
        }

        private void NumberInput_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // This only filters typed text. Pasted text is still caught by TryParse in
            // OkButton_Click.
            var regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void NumberInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                OkButton_Click(sender, e);
            }
            else if (e.Key == Key.Escape)
            {
                CancelButton_Click(sender, e);
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(NumberInput.Text))
            {
                ShowError(RestaurantPOS.Resources.Strings.MsgPleaseEnterNumber);
                return;
            }
            
            // Text that is too large for an int, such as 99999999999, fails to parse and shows the
            // valid-number message.
            if (Int32.TryParse(NumberInput.Text, out int tableNo))
            {
                if (tableNo <= 0)
                {
                    ShowError(RestaurantPOS.Resources.Strings.MsgEnterPositiveNumber);
                    return;
                }
                // A number is refused if it is above the configured NumberOfTables or if any order
                // on that table is marked 'No'. The "_" in the message is replaced with the
                // number.
                if(tableNo > Properties.Settings.Default.NumberOfTables || RecordExists(tableNo) == true)
                {
                    ShowError(RestaurantPOS.Resources.Strings.MsgTableNumberNotAvailable.Replace("_", tableNo.ToString()));
                    return;
                }
                ResultNumber = tableNo;
                // If the update fails, its message has already been shown and the dialog stays
                // open for another try.
                if (UpdateTableNumber(Id, ResultNumber))
                    CloseRequested?.Invoke(true); 
            }
            else
            {
                ShowError(RestaurantPOS.Resources.Strings.MsgEnterValidNumber);
            }
        }
        private bool UpdateTableNumber(int id, int tableNo)
        {
            try
            {
                string databasePath = MainWindow.DatabaseFile;
                string connectionString = $"Data Source={databasePath};Version=3;";
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using SQLiteCommand command = new SQLiteCommand("UPDATE Orders SET TableNumber = @tableNo WHERE Id = @id;", conn);
                    command.Parameters.AddWithValue("@id", id);
                    command.Parameters.AddWithValue("@tableNo", tableNo);
                    command.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
                return false;
            }
        }
        private bool RecordExists(int checkTableNo)
        {
            try
            {
                using (var conn = new SQLiteConnection($"Data Source={MainWindow.DatabaseFile};Version=3;"))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(
                        "SELECT COUNT(1) FROM Orders WHERE TableNumber = @tableNo AND TableAvailability = 'No';", conn))
                    {
                        cmd.Parameters.AddWithValue("@tableNo", checkTableNo);

                        var count = cmd.ExecuteScalar();
                        // A table counts as occupied when at least one order on it has
                        // TableAvailability 'No'.
                        return count != null && count != DBNull.Value && Convert.ToInt32(count) > 0;
                    }
                }
            }
            catch (Exception)
            {
                // A failed lookup counts as occupied, so the table cannot be chosen while the
                // database cannot be checked.
                return true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // The result is reset so a host reading ResultNumber after cancel sees 0, not an
            // earlier value.
            ResultNumber = 0;
            CloseRequested?.Invoke(false);
        }

        private void ShowError(string message)
        {
            ErrorText.Text = message;
            ErrorText.Visibility = Visibility.Visible;

            // Each run moves 10 pixels and back in 50 ms, and it does this twice, which makes a
            // 200 ms shake.
            var animation = new DoubleAnimation
            {
                From = 0,
                To = 10,
                Duration = TimeSpan.FromMilliseconds(50),
                AutoReverse = true,
                RepeatBehavior = new RepeatBehavior(2)
            };
            // A new transform is used each time, so a repeated error starts a fresh shake from 0.
            NumberInput.RenderTransform = new TranslateTransform();
            NumberInput.RenderTransform.BeginAnimation(TranslateTransform.XProperty, animation);
        }
    }
}
