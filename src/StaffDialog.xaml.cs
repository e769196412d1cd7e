using System.ComponentModel;
using System.Data.SQLite;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Globalization;

namespace RestaurantPOS
{
    public partial class StaffDialog : Window, INotifyPropertyChanged
    {
		#region ENGLISH/URDU SUPPORT
		// ===> CONSTRUCTOR
		public StaffDialog()
        {
            InitializeComponent();
			// ==> ENGLISH/URDU SUPPORT
			if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft == true)
			{
				this.FlowDirection = FlowDirection.RightToLeft;
			}
			this.Loaded += StaffDialog_Loaded;
        }
		#endregion

		public string StaffName { get; set; }
        public string Username { get; set; }

        public string Email { get; set; }
        public string Role { get; set; }
		public event PropertyChangedEventHandler PropertyChanged;

		// ===> STAFF DIALOG (LOADED)
		private void StaffDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Set the ComboBox items
            cmbRoles.ItemsSource = new string[] { RestaurantPOS.Resources.Strings.StrAdmin, RestaurantPOS.Resources.Strings.StrManager, RestaurantPOS.Resources.Strings.StrStaff }; // Same as roles in db
            // An empty property name tells WPF bindings that every property changed. The
            // properties do not notify on their own, so values set in an object initializer after
            // the constructor only reach the fields through this call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty)); // Show the values set after construction

            // The admin user keeps its username and role
            if (txtUsername.Text.ToLower() != "admin")
            {
                txtName.Focus(); // Move to the Name field
            }
            else
            {
                txtUsername.IsEnabled = false; // You can't change the admin username
                cmbRoles.IsEnabled = false;
                txtEmail.Focus(); // Move to the Email field
            }
        }

		// ===> TEXT BOXES FOR USERNAME
		private void UsernameTextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Stopping Space at key level keeps spaces out of the username. The regex filter below
            // only checks text input events.
            if (e.Key == Key.Space)
            {
                e.Handled = true; // Suppress the space character
            }
        }

		// ===> TEXT BOXES
		private void ValidationTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The input is checked one character at a time: only ASCII letters and digits get
            // through. Anything else, such as "é", "_" or "-", is rejected.
            var regex = new Regex("^[a-zA-Z0-9]*$");
            e.Handled = !regex.IsMatch(e.Text);
        }

		// ===> BUTTON SAVE CLICK
		private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // ===> EMAIL VALIDATION
            if (!string.IsNullOrEmpty(txtEmail.Text) && !IsValidEmail(txtEmail.Text))
            {
				POSMessageBoxOK.Show(RestaurantPOS.Resources.Strings.StrInvalidEmailAddress);
                return;
            }

            this.DialogResult = true;
            this.Close();
        }

		// ===> FUNCTION ==> EMAIL VALIDATION
		private bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            // Regex for validating email
            string emailRegex = @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$";
            return Regex.IsMatch(email, emailRegex);
        }
    }
}
