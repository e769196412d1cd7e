using RestaurantPOS.Resources;
using System;
using System.Data.SQLite;
using System.Globalization;
using System.Windows;

namespace RestaurantPOS
{
    class UpdateDBStructure
    {
        public UpdateDBStructure()
        {

        }

        public void UpdateDB()
        {
            POSMessageBox dlg = new(Strings.StrDoYouWantToUpdateDBstructure);
            // Mirrors the confirmation dialog for right-to-left UI cultures.
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                dlg.FlowDirection = FlowDirection.RightToLeft;
            }
            // ShowDialog returns bool?, so only an explicit true proceeds; false or null skips the
            // update and the success message.
            if (dlg.ShowDialog() == true)
            {
                string _databaseFile = MainWindow.DatabaseFile;

                // FailIfMissing=True makes Open throw when the file is absent instead of creating
                // a new empty database.
                using (SQLiteConnection conn = new($"Data Source=" + $"{_databaseFile};Version=3;FailIfMissing=True"))
                {
                    conn.Open();

                    // No transaction wraps these calls, so each ALTER commits on its own; if one
                    // throws, earlier columns stay added and a rerun resumes with the rest.
                    AddColumnIfMissing(conn, "Users", "StaffName", "TEXT");
                    AddColumnIfMissing(conn, "Users", "Role", "TEXT");
                    AddColumnIfMissing(conn, "Users", "Email", "TEXT");
                    // SQLite only accepts an added NOT NULL column with a non-null default, which
                    // existing rows then receive.
                    AddColumnIfMissing(conn, "Users", "IsActive", "INTEGER NOT NULL DEFAULT 1");

                    AddColumnIfMissing(conn, "MenuItems", "Name", "TEXT");
                    AddColumnIfMissing(conn, "MenuItems", "Category", "TEXT");
                    AddColumnIfMissing(conn, "MenuItems", "Price", "REAL NOT NULL DEFAULT 0");
                    AddColumnIfMissing(conn, "MenuItems", "Tax", "REAL NOT NULL DEFAULT 0");
                    AddColumnIfMissing(conn, "MenuItems", "Stock", "INTEGER NOT NULL DEFAULT 0");

                    AddColumnIfMissing(conn, "Orders", "InvoiceNumber", "TEXT");
                    AddColumnIfMissing(conn, "Orders", "OrderNumber", "INTEGER");
                    AddColumnIfMissing(conn, "Orders", "TableNumber", "INTEGER");
                    AddColumnIfMissing(conn, "Orders", "TableAvailability", "TEXT");
                    AddColumnIfMissing(conn, "Orders", "CustomerCount", "INTEGER");
                    AddColumnIfMissing(conn, "Orders", "OrderType", "TEXT");
                    AddColumnIfMissing(conn, "Orders", "OrderType_En", "TEXT");
                    AddColumnIfMissing(conn, "Orders", "Status", "TEXT");
                    AddColumnIfMissing(conn, "Orders", "TotalAmount", "REAL NOT NULL DEFAULT 0");
                    AddColumnIfMissing(conn, "Orders", "DiscountRate", "REAL NOT NULL DEFAULT 0");
                    AddColumnIfMissing(conn, "Orders", "TotalDiscount", "REAL NOT NULL DEFAULT 0");
                    AddColumnIfMissing(conn, "Orders", "TotalTax", "REAL NOT NULL DEFAULT 0");
                    AddColumnIfMissing(conn, "Orders", "NetValue", "REAL");
                    AddColumnIfMissing(conn, "Orders", "Tip", "REAL DEFAULT 0");
                    AddColumnIfMissing(conn, "Orders", "PaymentMethod", "TEXT");
                    AddColumnIfMissing(conn, "Orders", "PaymentMethod_En", "TEXT");
                    AddColumnIfMissing(conn, "Orders", "PaymentStatus", "TEXT");
                    AddColumnIfMissing(conn, "Orders", "CustomerDetails", "TEXT");
                    AddColumnIfMissing(conn, "Orders", "IsCounted", "INTEGER NOT NULL DEFAULT 1");
                    AddColumnIfMissing(conn, "Orders", "CreatedAt", "TEXT");

                    AddColumnIfMissing(conn, "OrderItems", "MenuItemName", "TEXT");
                    AddColumnIfMissing(conn, "OrderItems", "MenuItemCategory", "TEXT");
                    AddColumnIfMissing(conn, "OrderItems", "Quantity", "INTEGER NOT NULL DEFAULT 0");
                    AddColumnIfMissing(conn, "OrderItems", "UnitPrice", "REAL NOT NULL DEFAULT 0");
                    AddColumnIfMissing(conn, "OrderItems", "UnitDiscount", "REAL NOT NULL DEFAULT 0");
                    AddColumnIfMissing(conn, "OrderItems", "UnitTax", "REAL NOT NULL DEFAULT 0");
                    AddColumnIfMissing(conn, "OrderItems", "Note", "TEXT");
                    AddColumnIfMissing(conn, "OrderItems", "IsCounted", "INTEGER NOT NULL DEFAULT 1");
                    // Must run after Orders.CreatedAt above, because adding this column triggers a
                    // backfill that reads Orders.CreatedAt.
                    AddColumnIfMissing(conn, "OrderItems", "CreatedAt", "TEXT");

                    AddColumnIfMissing(conn, "Customers", "Name", "TEXT");
                    AddColumnIfMissing(conn, "Customers", "Phone", "TEXT");
                    AddColumnIfMissing(conn, "Customers", "Email", "TEXT");
                    AddColumnIfMissing(conn, "Customers", "Address", "TEXT");

                    AddColumnIfMissing(conn, "Settings", "Id", "INTEGER");
                    AddColumnIfMissing(conn, "Settings", "Logo", "BLOB");
                }
                // Reached only after the connection is disposed and every call succeeded; any
                // exception above propagates and skips this message.
                POSMessageBoxOK.Show(Strings.StrDB_StructureUpdatedSuccessfully);
            }
        }

        /// <summary>
        /// Names and definition go into the SQL as raw text because SQLite cannot bind identifiers
        /// as parameters.
        /// </summary>
        private void AddColumnIfMissing(SQLiteConnection conn, string tableName, string columnName, string columnDefinition)
        {
            if (!ColumnExists(conn, tableName, columnName))
            {
                using (var cmd = new SQLiteCommand(
                    $"ALTER TABLE {tableName} ADD COLUMN {columnName} {columnDefinition};", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                // The backfill runs only in the call that just added the column, copying each
                // item's order CreatedAt; WHERE EXISTS limits it to items whose OrderId matches an
                // order, leaving others NULL.
                if (columnName == "CreatedAt" && tableName == "OrderItems")
                {
                    using (var update = new SQLiteCommand(
                        @"UPDATE OrderItems
                                        SET CreatedAt = (
                                            SELECT Orders.CreatedAt
                                            FROM Orders
                                            WHERE Orders.Id = OrderItems.OrderId)
                                        WHERE EXISTS (
                                            SELECT 1
                                            FROM Orders
                                            WHERE Orders.Id = OrderItems.OrderId);", conn))
                    {
                        update.ExecuteNonQuery();
                    }
                }
            }
        }

        private bool ColumnExists(SQLiteConnection conn, string tableName, string columnName)
        {
            using (var cmd = new SQLiteCommand($"PRAGMA table_info({tableName});", conn))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // The comparison ignores case, matching SQLite's case-insensitive column
                    // names; "createdat" counts as present "CreatedAt".
                    if (reader["name"].ToString().Equals(columnName, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            return false;
        }
    }
}
