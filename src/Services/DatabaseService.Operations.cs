/*
 * Stores and reads the restaurant's operational data in SQLite: audit log entries, cash drawer
 * movements, a queue of failed print jobs, four-digit mobile staff PINs, JSON snapshots of each
 * table's open order, mobile request ids, and a bulk wipe of sales data. Every method opens and
 * disposes its own connection from the class's ConnectionString, so no connection state is shared
 * between calls. Timestamps are written as fixed-width "yyyy-MM-dd HH:mm:ss" text, which lets
 * plain string comparison order them in time. The PIN lookups call EnsureMobilePins first, so
 * every active employee has a PIN before one is read.
 */
using Microsoft.Data.Sqlite;
using RestaurantPOS.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace RestaurantPOS.Services
{
    public static partial class DatabaseService
    {
        /// <summary>
        /// Base folder of the running program; the database lives in its "Data" subfolder.
        /// </summary>
        public static readonly string ProgramDirectory =
            AppContext.BaseDirectory;

        public static readonly string DatabaseDirectory =
            Path.Combine(
                ProgramDirectory,
                "Data");

        /// <summary>
        /// Full database file path, formed as base folder, then Data, then restaurantpos.db.
        /// </summary>
        public static readonly string DatabasePath =
            Path.Combine(
                DatabaseDirectory,
                "restaurantpos.db");

        /// <summary>
        /// Returns the newest entries first by Id, at most limit rows; in SQLite a negative LIMIT
        /// removes the cap.
        /// </summary>
        public static List<AuditLogRecord> LoadAuditLogs(int limit = 300)
        {
            var results = new List<AuditLogRecord>();
            using (var connection = new SqliteConnection(ConnectionString))
            {
                connection.Open();
                using var command = connection.CreateCommand();
                command.CommandText = "SELECT Id,CreatedAt,Employee,Action,TableNumber,Details FROM AuditLogs ORDER BY Id DESC LIMIT $n";
                command.Parameters.AddWithValue("$n", limit);
                using var reader = command.ExecuteReader();
                // CreatedAt is parsed with the current culture, so it relies on the stored
                // fixed-width text format.
                while (reader.Read()) results.Add(new AuditLogRecord
                {
                    Id = reader.GetInt64(0),
                    CreatedAt = DateTime.Parse(reader.GetString(1)),
                    Employee = reader.GetString(2),
                    Action = reader.GetString(3),
                    TableNumber = reader.GetString(4),
                    Details = reader.GetString(5)
                });
                return results;
            }
        }

        /// <summary>
        /// Records a drawer movement and then an audit entry whose action is "CASH_" plus type,
        /// e.g. type "IN" with 12.5 and "tips" gives action "CASH_IN" and details "12.50 tips" in
        /// the current culture's number format.
        /// </summary>
        public static void AddCashMovement(string type, decimal amount, string description, string employee)
        {
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "INSERT INTO CashMovements(CreatedAt,Type,Amount,Description,Employee) VALUES($d,$t,$a,$x,$e)";
            // This sortable text format is what GetCashMovementNet compares against with >=.
            command.Parameters.AddWithValue("$d", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            command.Parameters.AddWithValue("$t", type);
            // The amount is stored as a double, so decimal digits beyond double precision are not
            // kept.
            command.Parameters.AddWithValue("$a", (double)amount);
            command.Parameters.AddWithValue("$x", description ?? "");
            command.Parameters.AddWithValue("$e", employee ?? "");
            command.ExecuteNonQuery();
            // Runs only after the insert succeeded; an exception from the insert skips the audit
            // entry.
            AddAudit(employee, "CASH_" + type, "", $"{amount:N2} {description}");
        }

        /// <summary>
        /// Sums movements from the given time onward: Type 'IN' adds, any other type subtracts. For
        /// example IN 100 and OUT 30 give 70; with no rows COALESCE yields 0.
        /// </summary>
        public static decimal GetCashMovementNet(DateTime from)
        {
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT COALESCE(SUM(CASE WHEN Type='IN' THEN Amount ELSE -Amount END),0) FROM CashMovements WHERE CreatedAt >= $d";
            command.Parameters.AddWithValue("$d", from.ToString("yyyy-MM-dd HH:mm:ss"));
            // The scalar arrives as a number from SQLite and is converted to decimal with the
            // invariant culture; the ?? 0 covers a null result.
            return Convert.ToDecimal(command.ExecuteScalar() ?? 0, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Queues a failed print job as unresolved (Resolved=0) so it appears in LoadPrintFailures
        /// until ResolvePrintFailure is called.
        /// </summary>
        public static void AddPrintFailure(string printer, string table, string guest, string payload)
        {
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "INSERT INTO PrintFailures(CreatedAt,PrinterTarget,TableNumber,Guest,Payload,Resolved) VALUES($d,$p,$t,$g,$x,0)";
            command.Parameters.AddWithValue("$d", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            command.Parameters.AddWithValue("$p", printer ?? "");
            command.Parameters.AddWithValue("$t", table ?? "");
            command.Parameters.AddWithValue("$g", guest ?? "");
            command.Parameters.AddWithValue("$x", payload ?? "");
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Only unresolved failures are returned, newest first, so Resolved is false on every
        /// record read here.
        /// </summary>
        public static List<PrintFailureRecord> LoadPrintFailures()
        {
            var results = new List<PrintFailureRecord>();
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT Id,CreatedAt,PrinterTarget,TableNumber,Guest,Payload,Resolved FROM PrintFailures WHERE Resolved=0 ORDER BY Id DESC";
            using var reader = command.ExecuteReader();
            while (reader.Read()) results.Add(new PrintFailureRecord
            {
                Id = reader.GetInt64(0),
                CreatedAt = DateTime.Parse(reader.GetString(1)),
                PrinterTarget = reader.GetString(2),
                TableNumber = reader.GetString(3),
                Guest = reader.GetString(4),
                Payload = reader.GetString(5),
                Resolved = reader.GetInt32(6) != 0
            });
            return results;
        }

        /// <summary>
        /// Marks one failure resolved; an unknown id updates no row and raises no error.
        /// </summary>
        public static void ResolvePrintFailure(long id)
        {
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "UPDATE PrintFailures SET Resolved=1 WHERE Id=$id";
            command.Parameters.AddWithValue("$id", id);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Gives each active employee a random four-digit PIN, avoiding PINs already present in
        /// MobileStaffPins.
        /// </summary>
        public static void EnsureMobilePins()
        {
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            var usedPins = new HashSet<string>();
            // Existing PINs are collected first so that new ones can be drawn distinct from them.
            using (var listCommand = connection.CreateCommand())
            {
                listCommand.CommandText = "SELECT Pin FROM MobileStaffPins";
                using var reader = listCommand.ExecuteReader();
                while (reader.Read())
                    if (!reader.IsDBNull(0)) usedPins.Add(Convert.ToString(reader.GetValue(0), CultureInfo.InvariantCulture) ?? "");
            }
            foreach (var employee in LoadEmployees().Where(x => x.IsActive))
            {
                string pin;
                // Draws until an unused PIN appears; there are only 9000 values (1000 to 9999), so
                // once 9000 are used the loop stops retrying and accepts a repeat rather than spin
                // forever.
                do
                {
                    // The upper bound of GetInt32 is exclusive, giving 1000 to 9999, all already
                    // four digits.
                    pin = RandomNumberGenerator.GetInt32(1000, 10000).ToString("0000");
                } while (usedPins.Count < 9000 && usedPins.Contains(pin));
                using var command = connection.CreateCommand();
                // INSERT OR IGNORE skips the row when it breaks a constraint of MobileStaffPins.
                command.CommandText = "INSERT OR IGNORE INTO MobileStaffPins(EmployeeId,Pin) VALUES($id,$p)";
                command.Parameters.AddWithValue("$id", employee.Id);
                command.Parameters.AddWithValue("$p", pin);
                // The PIN is marked used only when a row was written, so a skipped PIN stays
                // available for the next employee.
                if (command.ExecuteNonQuery() > 0) usedPins.Add(pin);
            }
        }

        /// <summary>
        /// Returns an empty string when the employee has no PIN row; each call first reruns
        /// EnsureMobilePins over all employees.
        /// </summary>
        public static string GetMobilePin(long employeeId)
        {
            EnsureMobilePins();
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT Pin FROM MobileStaffPins WHERE EmployeeId=$id";
            command.Parameters.AddWithValue("$id", employeeId);
            return Convert.ToString(command.ExecuteScalar()) ?? "";
        }

        public static bool ValidateMobilePin(long employeeId, string pin)
        {
            // A null pin is compared as an empty string.
            return GetMobilePin(employeeId) == (pin ?? "");
        }

        public static EmployeeConfig? FindActiveEmployeeByMobilePin(string pin)
        {
            EnsureMobilePins();
            // Scans active employees in load order and returns the first whose PIN matches, or
            // null; every GetMobilePin call repeats EnsureMobilePins, so the cost grows with the
            // employee count.
            return LoadEmployees().FirstOrDefault(e => e.IsActive && GetMobilePin(e.Id) == (pin ?? ""));
        }

        /// <summary>
        /// Persists one table's open order as a JSON snapshot, or removes its row when there is
        /// nothing to keep.
        /// </summary>
        public static void SaveOpenOrder(RestaurantTable table)
        {
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            // Add-guest tabs are left out of the snapshot.
            var groups = table.OrderGroups.Where(g => !g.IsAddGuestTab).ToList();
            // A table with no item of positive quantity, no pending cancellations and no started
            // order has its row deleted instead of saved.
            if (!groups.Any(g => g.OrderItems.Any(i => i.Quantity > 0)) && table.PendingCancellations.Count == 0 && !table.IsOrderStarted)
            {
                using var deleteCommand = connection.CreateCommand();
                // With a known Id the delete also matches by Id, so a row kept under an older
                // table number for the same table is removed too.
                deleteCommand.CommandText = table.Id > 0
                    ? "DELETE FROM OpenOrders WHERE TableId=$id OR TableNumber=$t"
                    : "DELETE FROM OpenOrders WHERE TableNumber=$t";
                if (table.Id > 0) deleteCommand.Parameters.AddWithValue("$id", table.Id);
                deleteCommand.Parameters.AddWithValue("$t", table.TableNumber);
                deleteCommand.ExecuteNonQuery();
                return;
            }
            // Only items with Quantity above zero are kept; pending cancellations are copied as
            // they stand.
            var snapshot = new OpenOrderSnapshot
            {
                TableId = table.Id,
                TableNumber = table.TableNumber,
                IsOccupied = table.IsOccupied,
                IsOrderStarted = table.IsOrderStarted,
                GuestCount = table.GuestCount,
                PaymentMode = table.PaymentMode,
                Groups = groups.Select(g => new OpenOrderGroupSnapshot
                {
                    Name = g.Name,
                    Items = g.OrderItems.Where(i => i.Quantity > 0).Select(i => new OpenOrderItemSnapshot
                    {
                        ProductName = i.ProductName,
                        Category = i.Category,
                        Memo = i.Memo,
                        PrinterTarget = i.PrinterTarget,
                        Quantity = i.Quantity,
                        SubmittedQuantity = i.SubmittedQuantity,
                        UnitPrice = i.UnitPrice,
                        IsDiscounted = i.IsDiscounted,
                        IvaApplicable = i.IvaApplicable
                    }).ToList()
                }).ToList(),
                PendingCancellations = table.PendingCancellations.Select(x => new OpenCancellationSnapshot
                {
                    OrderGroupName = x.OrderGroupName,
                    ProductName = x.ProductName,
                    PrinterTarget = x.PrinterTarget,
                    Memo = x.Memo,
                    Quantity = x.Quantity,
                    UnitPrice = x.UnitPrice
                }).ToList()
            };

            // Clearing and upserting share one transaction, so a failure leaves the previous row
            // in place.
            using var transaction = connection.BeginTransaction();
            // Rows matching either the Id or the number are cleared so one table never keeps two
            // rows after a renumbering; tables without an Id rely on the upsert alone.
            if (table.Id > 0)
            {
                using var clearCommand = connection.CreateCommand();
                clearCommand.Transaction = transaction;
                clearCommand.CommandText = "DELETE FROM OpenOrders WHERE TableId=$id OR TableNumber=$t;";
                clearCommand.Parameters.AddWithValue("$id", table.Id);
                clearCommand.Parameters.AddWithValue("$t", table.TableNumber);
                clearCommand.ExecuteNonQuery();
            }
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            // ON CONFLICT(TableNumber) in SQLite needs a unique index on TableNumber; a
            // conflicting insert overwrites that row's Id, JSON and time.
            command.CommandText =
@"INSERT INTO OpenOrders(TableNumber,TableId,JsonData,UpdatedAt)
VALUES($t,$id,$j,$d)
ON CONFLICT(TableNumber) DO UPDATE SET
    TableId=excluded.TableId,
    JsonData=excluded.JsonData,
    UpdatedAt=excluded.UpdatedAt;";
            command.Parameters.AddWithValue("$t", table.TableNumber);
            command.Parameters.AddWithValue("$id", table.Id);
            command.Parameters.AddWithValue("$j", System.Text.Json.JsonSerializer.Serialize(snapshot));
            command.Parameters.AddWithValue("$d", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            command.ExecuteNonQuery();
            transaction.Commit();
        }

        public static void DeleteOpenOrder(string tableNumber)
        {
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "DELETE FROM OpenOrders WHERE TableNumber=$t";
            command.Parameters.AddWithValue("$t", tableNumber);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes rows matching either the table Id or the table number.
        /// </summary>
        public static void DeleteOpenOrder(long tableId, string tableNumber)
        {
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "DELETE FROM OpenOrders WHERE TableId=$id OR TableNumber=$t";
            command.Parameters.AddWithValue("$id", tableId);
            command.Parameters.AddWithValue("$t", tableNumber);
            command.ExecuteNonQuery();
        }

        public static void SaveOpenOrders(IEnumerable<RestaurantTable> tables)
        {
            // Each table is saved with its own connection and transaction, so an exception midway
            // keeps the tables saved before it.
            foreach (var table in tables) SaveOpenOrder(table);
        }

        /// <summary>
        /// Rows come back sorted by TableNumber as text, so "10" sorts before "2".
        /// </summary>
        public static List<OpenOrderSnapshot> LoadOpenOrders()
        {
            var results = new List<OpenOrderSnapshot>();
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT TableId, TableNumber, JsonData FROM OpenOrders ORDER BY TableNumber";
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                // A row whose JSON fails to parse is logged and skipped so the other open orders
                // still load.
                try
                {
                    var snapshot = System.Text.Json.JsonSerializer.Deserialize<OpenOrderSnapshot>(reader.GetString(2));
                    if (snapshot == null) continue;
                    long sqlTableId = reader.IsDBNull(0) ? 0 : reader.GetInt64(0);
                    // Id and number missing from the JSON are filled from the row's own columns.
                    if (snapshot.TableId <= 0) snapshot.TableId = sqlTableId;
                    if (string.IsNullOrWhiteSpace(snapshot.TableNumber)) snapshot.TableNumber = reader.GetString(1);
                    results.Add(snapshot);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceWarning($"Open order of table {reader[1]} could not be read: {ex.Message}");
                }
            }
            return results;
        }

        /// <summary>
        /// Returns true when the request id was newly recorded and false when the insert was
        /// ignored by a constraint; a blank id always returns true and is not recorded.
        /// </summary>
        public static bool TryRegisterMobileRequest(string requestId)
        {
            if (string.IsNullOrWhiteSpace(requestId)) return true;
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "INSERT OR IGNORE INTO MobileOrderRequests(RequestId,CreatedAt) VALUES($id,$d)";
            command.Parameters.AddWithValue("$id", requestId);
            command.Parameters.AddWithValue("$d", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            return command.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Wipes sales, payments, expenses, cash, sessions, open orders, mobile requests and print
        /// failures in one transaction, together with the matching audit entries.
        /// </summary>
        public static void DeleteAllSalesAndExpenses()
        {
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            using var transaction = connection.BeginTransaction();
            foreach (var table in new[] { "SaleItems", "Payments", "Expenses", "CashMovements", "BusinessSessions", "OpenOrders", "MobileOrderRequests", "PrintFailures" })
            {
                using var command = connection.CreateCommand();
                command.Transaction = transaction;
                // Table names come from the fixed array above, which is why they are interpolated
                // rather than bound as parameters.
                command.CommandText = $"DELETE FROM {table};";
                command.ExecuteNonQuery();
            }
            // Only audit entries with these action prefixes are removed; other audit entries stay.
            // In LIKE the underscore matches any single character, so 'CASH_%' also matches
            // actions such as "CASHX...".
            using var audit = connection.CreateCommand();
            audit.Transaction = transaction;
            audit.CommandText =
@"DELETE FROM AuditLogs
 WHERE Action LIKE 'CASH_%'
    OR Action LIKE 'SALE_%'
    OR Action LIKE 'PAYMENT_%'
    OR Action LIKE 'EXPENSE_%'
    OR Action LIKE 'BUSINESS_%'
    OR Action LIKE 'ORDER_%'
    OR Action LIKE 'MOBILE_ORDER%';";
            audit.ExecuteNonQuery();
            // If any step throws before this commit, disposing the transaction rolls everything
            // back.
            transaction.Commit();
        }
    }
}
