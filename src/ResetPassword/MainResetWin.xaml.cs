using RestaurantPOS.Resources;
using System;
using System.Data.SQLite;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Threading;

namespace RestaurantPOS.ResetPassword
{
    /// <summary>
    /// Forgotten password: a one-time code goes to the user's e-mail in Users; once the code is entered
    /// in time and within its tries, a new password is stored.
    /// </summary>
    public partial class MainResetWin : Window
    {
        private static readonly TimeSpan CodeValidity = TimeSpan.FromMinutes(5);
        private static readonly TimeSpan ResendWait = TimeSpan.FromMinutes(2);
        private const int MaxAttempts = 3;

        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private string? code;
        private string? codeUsername;
        private DateTime codeExpires;
        /// <summary>
        /// MinValue lets the first request through the resend wait.
        /// </summary>
        private DateTime codeSent = DateTime.MinValue;
        private int attemptsLeft;
        private string? verifiedUsername;

        public MainResetWin()
        {
            InitializeComponent();
            timer.Tick += Timer_Tick;
            txtUsername.Focus();
        }

        private async void SendCode_Click(object sender, RoutedEventArgs e)
        {
            string username = txtUsername.Text.Trim();
            if (string.IsNullOrEmpty(username))
            {
                txtStatus.Text = Strings.StrAllFieldsAreRequired;
                return;
            }
            if (DateTime.Now - codeSent < ResendWait)
            {
                txtStatus.Text = Strings.StrPleaseWaitBeforeRequestingAnotherCode;
                return;
            }

            // Disabled while the mail is being sent so the code cannot be requested twice at once.
            btnSendCode.IsEnabled = false;
            try
            {
                string? email = GetEmail(username);
                if (string.IsNullOrWhiteSpace(email))
                {
                    txtStatus.Text = Strings.StrNoDataExistsForGivenUsername_;
                    return;
                }

                txtStatus.Text = Strings.StrSendingAuthCode;
                // A cryptographic random number padded to six digits, e.g. 4271 becomes "004271".
                string newCode = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
                using (SmtpClient client = new SmtpClient(Properties.Settings.Default.SmtpHost, Properties.Settings.Default.SmtpPort))
                using (MailMessage message = new MailMessage(Properties.Settings.Default.SmtpSender, email, Strings.StrResetPassword,
                    Strings.StrEnterOTP + ": " + newCode + "\n" + Strings.StrCodeExpiresIn + " " + CodeValidity.TotalMinutes + " min."))
                {
                    await client.SendMailAsync(message);
                }

                // State changes only after the mail is sent. A failed send keeps any earlier code
                // and does not start the resend wait.
                code = newCode;
                codeUsername = username;
                codeSent = DateTime.Now;
                codeExpires = codeSent + CodeValidity;
                // A new code restores the three tries and cancels any earlier verification.
                attemptsLeft = MaxAttempts;
                verifiedUsername = null;
                panelNewPassword.IsEnabled = false;
                txtStatus.Text = Strings.StrAuthenticationCodeSent;
                // Called once right away so the countdown appears before the first one-second
                // tick.
                Timer_Tick(null, EventArgs.Empty);
                timer.Start();
                txtCode.Focus();
            }
            catch (Exception ex)
            {
                txtStatus.Text = ex.Message;
            }
            finally
            {
                btnSendCode.IsEnabled = true;
            }
        }

        private void Timer_Tick(object? sender, EventArgs e)
        {
            TimeSpan left = codeExpires - DateTime.Now;
            if (left > TimeSpan.Zero)
            {
                txtExpires.Text = Strings.StrCodeExpiresIn + " " + left.ToString(@"mm\:ss");
            }
            else
            {
                txtExpires.Text = Strings.StrOTPExpired;
                timer.Stop();
            }
        }

        private void VerifyCode_Click(object sender, RoutedEventArgs e)
        {
            if (code == null)
            {
                txtStatus.Text = Strings.StrNoOTPRequested;
                return;
            }
            // After three wrong codes the code stays locked until a new one is sent, which
            // requires the 2-minute wait since the last send.
            if (attemptsLeft <= 0)
            {
                txtStatus.Text = Strings.StrTooManyAttemptsOTPLocked;
                return;
            }
            if (DateTime.Now > codeExpires)
            {
                txtStatus.Text = Strings.StrOTPExpired;
                return;
            }

            if (txtCode.Text.Trim() == code)
            {
                verifiedUsername = codeUsername;
                // Clearing the code stops a verified code from being used again.
                code = null;
                timer.Stop();
                txtExpires.Text = string.Empty;
                txtStatus.Text = string.Empty;
                panelNewPassword.IsEnabled = true;
                newPasswordBox.Focus();
                return;
            }

            attemptsLeft--;
            txtStatus.Text = attemptsLeft > 0
                ? string.Format(Strings.StrInvalidCodeAttemptsLeft, attemptsLeft)
                : Strings.StrTooManyAttemptsOTPLocked;
        }

        private void ResetPassword_Click(object sender, RoutedEventArgs e)
        {
            // Uses the username captured when the code was sent, so editing the username box
            // afterwards does not change the target account.
            if (verifiedUsername == null)
            {
                txtStatus.Text = Strings.StrNoOTPRequested;
                return;
            }
            if (string.IsNullOrEmpty(newPasswordBox.Password))
            {
                txtStatus.Text = Strings.StrAllFieldsAreRequired;
                return;
            }
            if (newPasswordBox.Password != confirmPasswordBox.Password)
            {
                txtStatus.Text = Strings.StrNewPasswordsDontMatch;
                return;
            }

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection($"Data Source={MainWindow.DatabaseFile};Version=3;"))
                {
                    conn.Open();
                    using SQLiteCommand command = new SQLiteCommand("UPDATE Users SET Password = @password WHERE Username = @username", conn);
                    command.Parameters.AddWithValue("@password", RestaurantPOS.Services.DatabaseService.HashPassword(newPasswordBox.Password));
                    command.Parameters.AddWithValue("@username", verifiedUsername);
                    command.ExecuteNonQuery();
                }
                POSMessageBoxOK.Show(Strings.StrPasswordUpdatedSuccessfully);
                Close();
            }
            catch (Exception ex)
            {
                txtStatus.Text = ex.Message;
            }
        }

        private string? GetEmail(string username)
        {
            using (SQLiteConnection conn = new SQLiteConnection($"Data Source={MainWindow.DatabaseFile};Version=3;"))
            {
                conn.Open();
                using SQLiteCommand command = new SQLiteCommand("SELECT Email FROM Users WHERE Username = @username", conn);
                command.Parameters.AddWithValue("@username", username);
                // A missing user and a NULL Email both come back as null.
                return command.ExecuteScalar() as string;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object? sender, EventArgs e)
        {
            // Stops the countdown so it does not keep ticking after the window closes.
            timer.Stop();
        }
    }
}
