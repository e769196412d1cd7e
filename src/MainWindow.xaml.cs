using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using RestaurantPOS.Services;
using RestaurantPOS.ViewModels;

namespace RestaurantPOS
{
    public partial class MainWindow : Window
    {
        // ===> POS database and settings the screens share
        public static string DatabaseFile = OpenDatabaseFile();
        public static string currency = Properties.Settings.Default.Currency;
        public static decimal taxValue = Properties.Settings.Default.Tax / 100;
        public static string Printer1 = Properties.Settings.Default.ThermalPrinter1;
        public static string Printer2 = Properties.Settings.Default.ThermalPrinter2;
        public static bool PrintQRCode = Properties.Settings.Default.ShowQR;
        public static bool PrintRestaurantReceipt = Properties.Settings.Default.PrintRestaurantReceipt;
        public static bool RePrintRestaurantReceipt;
        public static string NewDatabase = "";

        private readonly MainViewModel viewModel;

        public MainWindow()
        {
            InitializeComponent();
            viewModel = new MainViewModel();
            PosRuntimeState.MainViewModel = viewModel;
            ShowLoginView();
        }

        public void ShowLoginView()
        {
            MainContent.Content = new LoginView(this);
        }

        public void OnLoginSuccess(string user, string role)
        {
            if (Properties.Settings.Default.UserInterface == "dubai")
                MainContent.Content = new MainControlTop(this, user, role);
            else
                MainContent.Content = new MainControl(this, user, role);
        }

        // ===> The back office: admin login, then the admin window or the opening and closing of the business day
        private void AdminButton_Click(object sender, RoutedEventArgs e)
        {
            AdminLoginWindow login = new AdminLoginWindow { Owner = this };
            if (login.ShowDialog() != true) return;

            if (login.SelectedAction == "ADMIN")
            {
                new AdminWindow { Owner = this }.ShowDialog();
                viewModel.LoadTables();
            }
            else if (login.SelectedAction == "OPEN")
            {
                decimal? openingCash = AskAmount(LocalizationService.AdminText("영업 개시") + " - " + LocalizationService.AdminText("최초 시재금"));
                if (openingCash.HasValue)
                    DatabaseService.OpenBusinessSession(openingCash.Value, login.SelectedAdminId);
            }
            else if (login.SelectedAction == "CLOSE")
            {
                decimal? actualCash = AskAmount(LocalizationService.AdminText("영업 마감") + " - " + LocalizationService.AdminText("실제 현금 보유액"));
                if (!actualCash.HasValue) return;
                var session = DatabaseService.CloseBusinessSession(actualCash.Value, login.SelectedAdminId);
                MessageBox.Show($"{LocalizationService.AdminText("예상 현금 보유액")}: {session.ExpectedCash:N2}\n{LocalizationService.AdminText("실제 현금 보유액")}: {session.ActualCash:N2}\n" +
                                $"{LocalizationService.AdminText("차액 (실제 - 예상)")}: {session.Difference:N2}", LocalizationService.AdminText("영업 마감"));
            }
        }

        private decimal? AskAmount(string title)
        {
            TextBox input = new TextBox { Margin = new Thickness(0, 8, 0, 8) };
            Button ok = new Button { Content = LocalizationService.AdminText("확인"), IsDefault = true, Width = 80, HorizontalAlignment = HorizontalAlignment.Right };
            Window dialog = new Window
            {
                Title = title,
                Owner = this,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new StackPanel { Margin = new Thickness(16), MinWidth = 280, Children = { new TextBlock { Text = title }, input, ok } }
            };
            ok.Click += (s, e) => dialog.DialogResult = true;
            dialog.Loaded += (s, e) => input.Focus();
            if (dialog.ShowDialog() != true) return null;
            if (decimal.TryParse(input.Text, out decimal amount) && amount >= 0) return amount;
            MessageBox.Show("금액이 올바르지 않습니다: " + input.Text, title);
            return null;
        }

        // ===> Settings.db, or a new database under the user's application data when it is unset or gone
        private static string OpenDatabaseFile()
        {
            string path = Properties.Settings.Default.db;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RestaurantPOS.db");
                CreateDB.CreateNewDB(path);
                Properties.Settings.Default.db = path;
                Properties.Settings.Default.Save();
            }
            return path;
        }
    }
}
