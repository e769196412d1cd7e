using System;
using System.IO;
using System.Windows;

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

        // ===> Settings.db, or a new database under the user's application data when it is unset or gone
        private static string OpenDatabaseFile()
        {
            string path = Properties.Settings.Default.db;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RestaurantPOS.db");
                CreateDB.CreateNewDB(path);
            }
            return path;
        }
    }
}
