using System;
using System.Windows.Controls;
using System.Data.SQLite;
using System.Windows.Media;

namespace RestaurantPOS
{
    public partial class TableItem : UserControl
    {
        public int Id { get; set; }

		// ===> events for main window
		public event EventHandler<IdEventArgs> BookTable;
        public event EventHandler<IdEventArgs> ReleaseTable;
        public event Action<int> ChangeTable; // Edit table number of occupied table
        public event Action<string> SnackbarMessage;


		// ===> CONSTRUCTOR
		public TableItem(int id)
        {
            InitializeComponent();
            Id = id;
        }

		// ===> USER CONTROL
		private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Any ":" in the initial label text is removed once, when the control loads.
            tbIsAvailable.Text = tbIsAvailable.Text.Replace(":", "");
            tbReservedTo.Text = tbReservedTo.Text.Replace(":", "");
        }

		// ===> BUTTON BOOK TABLE
		private void btnBook_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A prefix match, since the label can hold more text after the status. It only works
            // while the label is set from the same resource string as StrOccupied.
            if (tbIsAvailable.Text.StartsWith(RestaurantPOS.Resources.Strings.StrOccupied)) // Can not book again if already occupied
            {
                SnackbarMessage?.Invoke(RestaurantPOS.Resources.Strings.MsgTableAlreadyOccupied);
                return;
            }
            // int.Parse throws if the label is not a whole number. The event carries the displayed
            // table number, not Id.
            int tableNumber = int.Parse(tbTableNumber.Text);
            BookTable?.Invoke(this, new IdEventArgs(tableNumber));
        }

		// ===> BUTTON RELEASE TABLE
		private void btnRelease_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // An exact match here, unlike the prefix check in btnBook_Click. Text that merely
            // starts with StrAvailable does not count as available.
            if (tbIsAvailable.Text == RestaurantPOS.Resources.Strings.StrAvailable)
            {
                POSMessageBoxOK.Show(RestaurantPOS.Resources.Strings.MsgTableAlreadyAvailable);
                return;
            }

            if (!CheckItemIfPaid())
            {
                SnackbarMessage?.Invoke(RestaurantPOS.Resources.Strings.MsgCannotReleaseTablePaymentPending);
                return;
            }

            int tableNumber = int.Parse(tbTableNumber.Text);
            ReleaseTable?.Invoke(this, new IdEventArgs(tableNumber));
        }

		// ===> FUNCTION ==> Check if table has paid orders
		private bool CheckItemIfPaid()
        {
			//Check if the orders is paid
			//If all the orders are paid then the table can be released
			string dbPath = MainWindow.DatabaseFile;

			// Starts as true, so a table with no matching order row counts as paid and can be
			// released.
			bool paymentStatus = true;
			using (var connection = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
			{
				connection.Open();
				//Check in the to determie the payment status
				var command = connection.CreateCommand();
				// Because of LIMIT 1 the loop reads at most one row, and that single row's status
				// decides the result.
				command.CommandText = "SELECT PaymentStatus FROM Orders WHERE Id = @id Limit 1;";
				command.Parameters.AddWithValue("@id", Id);

				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						var status = reader["PaymentStatus"].ToString();
						// The stored status is compared with the localized StrPaid text. A value
						// written under a different UI language will not match.
						if(status == RestaurantPOS.Resources.Strings.StrPaid)
						{
							paymentStatus =  true;
						}
						else
						{
							paymentStatus = false;
						}
					}
				}
			}
			return paymentStatus;
		}

		// ===> HYPERLINK MARKUP CLICK
		private void Hyperlink_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Get the order number based on table item
            ReceiptWindow receiptWindow = new ReceiptWindow(Id, this);
            receiptWindow.Show();
        }

		// ===> FUNCTION ==> RELEASE NOW WITHOUT ANY CONFIRMATION
		public void ReleaseNow()
        {
            // The release is shown on the control only; no database row is changed here.
            tbIsAvailable.Text = RestaurantPOS.Resources.Strings.StrAvailable;
            tbReservedTo.Text = string.Empty;
            tbIsAvailable.Foreground = System.Windows.Media.Brushes.Green;
            borderBackground.Background = System.Windows.Media.Brushes.Green;
            // Height 0 hides the PayNow link while leaving it Visible, whereas the edit link below
            // is collapsed.
            Hyperlink_PayNow.Height = 0; // To hide the PayNow click when table is released
            // ===> remove edit click hyperlink
            Hyperlink_EditTable.Visibility = System.Windows.Visibility.Collapsed;
        }

		// ===> HYPERLINK CHANGE TABLE
		private void HyperlinkEditTable_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            int tableNumber = int.Parse(tbTableNumber.Text); // Table number
            // Copy the order details to another table and clear this table and fill the other table
			ChangeTable?.Invoke(Id); // Id is used to copy order to new table
        }
    }

	// ===> CLASS EVENT ARGUMENTS
	public class IdEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the table number parsed from the label, not the control's Id.
        /// </summary>
        public int TableNumber { get; }

        public IdEventArgs(int tableNumber)
        {
            TableNumber = tableNumber;
        }
    }
}
