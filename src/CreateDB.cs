/*
 * Creates the SQLite database file if it is missing. It then creates the Users, MenuItems, Orders,
 * OrderItems, Customers and Settings tables if they are absent. After that, it seeds an admin
 * account and the single Settings row. All statements run one after another on one reused command,
 * and any exception is shown to the user instead of being thrown to the caller.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using System.Data.OleDb;
using System.Windows.Controls;
using System.Data.SQLite;

namespace RestaurantPOS
{
    public static class CreateDB
    {
        public static void CreateNewDB(string dbPath)
        {
            try
            {
                // An existing file is kept as it is, so running this again leaves stored data
                // alone.
                if (!File.Exists(dbPath))
                {
                    SQLiteConnection.CreateFile(dbPath);
                }

                using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
                {
                    conn.Open();

                    // IF NOT EXISTS makes repeat runs harmless, but it also means a table that
                    // already exists is never given columns added to these definitions later.
                    string createUsersTable = @"CREATE TABLE IF NOT EXISTS Users (
                                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                StaffName TEXT NOT NULL,                                
                                Username TEXT NOT NULL UNIQUE,
                                Password TEXT NOT NULL,
                                Role TEXT NOT NULL,
                                Email TEXT,
                                IsActive INTEGER NOT NULL)";

                    // Name is UNIQUE, so two menu items cannot share a name.
                    string createMenuItemTable = @"CREATE TABLE IF NOT EXISTS MenuItems (
                                 Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                 Name TEXT NOT NULL UNIQUE,
                                 Category TEXT NOT NULL,
                                 Price REAL NOT NULL,
                                 Tax REAL NOT NULL DEFAULT 0,
                                 Stock INTEGER NOT NULL)";

                    // InvoiceNumber must be unique per order. CreatedAt defaults to local time
                    // rather than UTC, and IsCounted defaults to 1.
                    string createOrdersTable = @"CREATE TABLE IF NOT EXISTS Orders (
                                 Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                 InvoiceNumber TEXT NOT NULL UNIQUE,
                                 OrderNumber INTEGER,
                                 TableNumber INTEGER,
                                 TableAvailability TEXT,
                                 CustomerCount INTEGER,
                                 OrderType TEXT NOT NULL,
                                 OrderType_En TEXT NOT NULL,
                                 Status TEXT NOT NULL,
                                 TotalAmount REAL NOT NULL,
                                 DiscountRate REAL NOT NULL DEFAULT 0, 
                                 TotalDiscount REAL DEFAULT 0,
                                 TotalTax REAL NOT NULL DEFAULT 0,
                                 NetValue REAL DEFAULT 0,
                                 Tip REAL DEFAULT 0,
                                 PaymentMethod TEXT,
                                 PaymentMethod_En TEXT,
                                 PaymentStatus TEXT,
                                 CustomerDetails TEXT,
                                 IsCounted INTEGER NOT NULL DEFAULT 1,
                                 CreatedAt DATETIME DEFAULT (datetime('now', 'localtime')))";

                    // Each line keeps its own copy of the item's name, category, price, discount
                    // and tax, so the line stays as it was sold.
                    string createOrderItemsTable = @"CREATE TABLE IF NOT EXISTS OrderItems (
                                  Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                  OrderId INTEGER NOT NULL,
                                  MenuItemId INTEGER NOT NULL,
                                  MenuItemName TEXT NOT NULL,
                                  MenuItemCategory TEXT NOT NULL,
                                  Quantity INTEGER NOT NULL,
                                  UnitPrice REAL NOT NULL,
                                  UnitDiscount REAL NOT NULL,
                                  UnitTax REAL NOT NULL,
                                  Note TEXT,
                                  IsCounted INTEGER NOT NULL DEFAULT 1,
                                  CreatedAt DATETIME DEFAULT (datetime('now', 'localtime')),
                                  FOREIGN KEY(OrderId) REFERENCES Orders(Id),
                                  FOREIGN KEY(MenuItemId) REFERENCES MenuItems(Id))";

                    // Phone is UNIQUE, but SQLite allows any number of rows whose Phone is NULL.
                    string createCustomersTable = @"CREATE TABLE IF NOT EXISTS Customers (
                                  Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                  Name TEXT NOT NULL,
                                  Phone TEXT UNIQUE,
                                  Email TEXT,
                                  Address TEXT)";

                    // Settings is used as a single row with Id 1 that holds the logo image.
                    string createSettingsTable = @"CREATE TABLE IF NOT EXISTS Settings (Id INTEGER PRIMARY KEY, Logo BLOB)";                    

                    var command = conn.CreateCommand();

                    command.CommandText = createUsersTable;
                    command.ExecuteNonQuery();

                    command.CommandText = createMenuItemTable;
                    command.ExecuteNonQuery();

                    command.CommandText = createOrdersTable;
                    command.ExecuteNonQuery();

                    command.CommandText = createOrderItemsTable;
                    command.ExecuteNonQuery();

                    command.CommandText = createCustomersTable;
                    command.ExecuteNonQuery();

                    command.CommandText = createSettingsTable;
                    command.ExecuteNonQuery();

                    // The seeding below depends only on whether a user named admin exists, not on
                    // whether the file was just created.
                    command.CommandText = "SELECT COUNT(*) FROM Users WHERE Username = 'admin'";
                    int count = Convert.ToInt32(command.ExecuteScalar());

                    // The admin row and Settings row 1 are added together. If admin has been
                    // removed while row 1 still exists, the Settings insert hits the primary key
                    // and the catch shows the error. The admin row inserted just before that is
                    // kept.
                    if (count == 0)
                    {
                        string password = "admin123";
                        command.CommandText = "INSERT INTO Users (StaffName, Username, Password, Role, IsActive) VALUES ('Administrator', 'admin', @password, 'Admin', 1)";
                        // The password is stored through the same hasher that ChangePassword uses
                        // for new passwords.
                        command.Parameters.AddWithValue("@password", HashPassword(password));
                        command.ExecuteNonQuery();
                        // Parameters are cleared because the command is reused, and later
                        // statements must not carry @password.
                        command.Parameters.Clear();

                        command.CommandText = "INSERT INTO Settings (Id) VALUES (1)";
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is only shown, so the caller goes on as if the database had been set
                // up.
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Delegates to the shared DatabaseService hasher so that seeded and changed passwords are
        /// stored the same way.
        /// </summary>
        private static string HashPassword(string password)
        {
            return RestaurantPOS.Services.DatabaseService.HashPassword(password);
        }
    }
}
