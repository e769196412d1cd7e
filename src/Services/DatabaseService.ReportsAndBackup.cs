/*
 * Keeps the POS users table aligned with an employee list, reads and soft-deletes payments for
 * sale management, aggregates non-deleted payments into per-method and per-product reports, seeds
 * demo sales, and backs up, restores and audits the SQLite database. Each public method opens its
 * own connection from ConnectionString, so no connection or transaction is shared between calls.
 * Payments and SaleItems are linked through SaleItems.PaymentId. Soft-deleted payments
 * (IsDeleted=1) still appear in GetSaleManagementRows but are excluded from both report
 * aggregations. Timestamps are written as text in yyyy-MM-dd HH:mm:ss form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.Data.Sqlite;
using RestaurantPOS.Models;

namespace RestaurantPOS.Services
{
    public static partial class DatabaseService
    {
        /// <summary>
        /// Upserts one PosUsers row per employee with a positive Id, matched on EmployeeId. An
        /// existing row gets its trimmed Name and IsActive refreshed but keeps its PIN. A missing
        /// row is inserted with a random unused four-digit PIN. Afterwards, any linked row whose
        /// EmployeeId is absent from the passed list is deactivated, not deleted; rows with a null
        /// EmployeeId are never touched. The employees sequence is enumerated twice. No transaction
        /// is used, so a failure partway through leaves the earlier rows already written.
        /// </summary>
        public static void SyncEmployeePosUsers(IEnumerable<EmployeeConfig> employees)
        {
            using var c = new SqliteConnection(ConnectionString);
            c.Open();
            // An employee with Id 0 or below gets no row, and any row linked to such an Id is
            // deactivated below, because the valid set excludes it too.
            foreach (var e in employees.Where(x => x.Id > 0))
            {
                using var cmd = c.CreateCommand();
                cmd.CommandText = "SELECT Id,Pin FROM PosUsers WHERE EmployeeId=$eid LIMIT 1;";
                cmd.Parameters.AddWithValue("$eid", e.Id);
                using var r = cmd.ExecuteReader();
                // The reader is closed before the update runs on the same connection. The continue
                // then skips the insert path, so an existing user's PIN is never regenerated.
                if (r.Read()) { long posId = r.GetInt64(0); r.Close(); using var u = c.CreateCommand(); u.CommandText="UPDATE PosUsers SET Name=$n, IsActive=$a WHERE Id=$id;"; u.Parameters.AddWithValue("$n", e.Name.Trim()); u.Parameters.AddWithValue("$a", e.IsActive ? 1 : 0); u.Parameters.AddWithValue("$id", posId); u.ExecuteNonQuery(); continue; }
                r.Close();
                // GetInt32(1000,10000) yields 1000 through 9999, so every PIN has exactly four
                // digits. The loop redraws while PosPinExists finds the value; for example, a draw
                // of 4821 already held by someone triggers another draw.
                string pin; do { pin=RandomNumberGenerator.GetInt32(1000,10000).ToString(); } while (PosPinExists(c,pin));
                using var ins = c.CreateCommand(); ins.CommandText="INSERT INTO PosUsers(Name,Pin,IsActive,EmployeeId) VALUES($n,$p,$a,$eid);"; ins.Parameters.AddWithValue("$n", e.Name.Trim()); ins.Parameters.AddWithValue("$p", pin); ins.Parameters.AddWithValue("$a", e.IsActive ? 1 : 0); ins.Parameters.AddWithValue("$eid", e.Id); ins.ExecuteNonQuery();
            }
            // The set holds the current employee ids; a linked PosUsers row whose EmployeeId is
            // not in it is collected for deactivation.
            var valid = employees.Where(x=>x.Id>0).Select(x=>x.Id).ToHashSet();
            using var linked = c.CreateCommand(); linked.CommandText="SELECT Id,EmployeeId FROM PosUsers WHERE EmployeeId IS NOT NULL;"; var ids=new System.Collections.Generic.List<long>();
            // Ids are gathered into a list first and updated only after the reader is disposed, so
            // no update runs while the reader is still open.
            using (var r=linked.ExecuteReader()) while (r.Read()) if (!valid.Contains(r.GetInt64(1))) ids.Add(r.GetInt64(0));
            foreach(var id in ids){ using var deactivate=c.CreateCommand(); deactivate.CommandText="UPDATE PosUsers SET IsActive=0 WHERE Id=$id;"; deactivate.Parameters.AddWithValue("$id",id); deactivate.ExecuteNonQuery(); }
        }
        /// <summary>
        /// Returns true when any PosUsers row, active or inactive, already uses this PIN. It runs
        /// on the caller's open connection, so it opens nothing itself.
        /// </summary>
        private static bool PosPinExists(SqliteConnection connection, string pin)
        {
            using var cmd = connection.CreateCommand();
            cmd.CommandText = "SELECT 1 FROM PosUsers WHERE Pin=$p LIMIT 1;";
            cmd.Parameters.AddWithValue("$p", pin);
            return cmd.ExecuteScalar() != null;
        }
        /// <summary>
        /// Physically removes the row, and an unknown Id simply affects nothing. If the row was
        /// linked to an employee, the next SyncEmployeePosUsers finds no match and inserts a fresh
        /// row with a new PIN.
        /// </summary>
        public static void DeletePosUser(long id)
        {
            using var c = new SqliteConnection(ConnectionString);
            c.Open();
            using var cmd = c.CreateCommand();
            cmd.CommandText = "DELETE FROM PosUsers WHERE Id=$id;";
            cmd.Parameters.AddWithValue("$id", id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns every payment created on the calendar day of date, including deleted ones with
        /// their deletion data, newest first with Id breaking ties. The range is half-open: a date
        /// at 15:20 becomes midnight of that day up to, but not including, midnight of the next
        /// day.
        /// </summary>
        public static List<SaleManagementRow> GetSaleManagementRows(DateTime date)
        {
            var rows = new List<SaleManagementRow>();
            var from = date.Date;
            var to = from.AddDays(1);
            using var c = new SqliteConnection(ConnectionString);
            c.Open();
            using var cmd = c.CreateCommand();
            // Wrapping both sides in datetime() compares normalized values rather than raw text.
            // IFNULL turns missing deletion and user fields into 0 or an empty string before they
            // reach the reader.
            cmd.CommandText = @"SELECT Id, TableNumber, OrderGroupName, PaymentMethod, CardType,
       BaseAmount, TipAmount, TotalPaid, CashReceived, ChangeAmount,
       CreatedAt, IFNULL(IsDeleted,0), DeletedAt, IFNULL(DeletedBy,''), IFNULL(PosUserId,0), IFNULL(PosUserName,'')
FROM Payments
WHERE datetime(CreatedAt) >= datetime($from)
  AND datetime(CreatedAt) < datetime($to)
ORDER BY datetime(CreatedAt) DESC, Id DESC;";
            cmd.Parameters.AddWithValue("$from", from.ToString("yyyy-MM-dd HH:mm:ss"));
            cmd.Parameters.AddWithValue("$to", to.ToString("yyyy-MM-dd HH:mm:ss"));
            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                // Money columns are read as double and converted to decimal, and nulls become 0 or
                // empty. TableNumber and CreatedAt are read without a null check, so both must be
                // non-null.
                rows.Add(new SaleManagementRow
                {
                    Id=r.GetInt64(0),
                    TableNumber=r.GetString(1),
                    OrderGroupName=r.IsDBNull(2)?string.Empty:r.GetString(2),
                    PaymentMethod=r.IsDBNull(3)?string.Empty:r.GetString(3),
                    CardType=r.IsDBNull(4)?string.Empty:r.GetString(4),
                    BaseAmount=r.IsDBNull(5)?0:Convert.ToDecimal(r.GetDouble(5)),
                    TipAmount=r.IsDBNull(6)?0:Convert.ToDecimal(r.GetDouble(6)),
                    TotalPaid=r.IsDBNull(7)?0:Convert.ToDecimal(r.GetDouble(7)),
                    CashReceived=r.IsDBNull(8)?0:Convert.ToDecimal(r.GetDouble(8)),
                    ChangeAmount=r.IsDBNull(9)?0:Convert.ToDecimal(r.GetDouble(9)),
                    CreatedAt=DateTime.Parse(r.GetString(10), CultureInfo.InvariantCulture),
                    IsDeleted=!r.IsDBNull(11) && r.GetInt32(11)!=0,
                    DeletedAt=r.IsDBNull(12)?null:DateTime.Parse(r.GetString(12), CultureInfo.InvariantCulture),
                    DeletedBy=r.IsDBNull(13)?string.Empty:r.GetString(13),
                    PosUserId=r.IsDBNull(14)?0:r.GetInt64(14),
                    PosUserName=r.IsDBNull(15)?string.Empty:r.GetString(15)
                });
            }
            return rows;
        }

        /// <summary>
        /// Returns one payment's line items in ascending Id order; an unknown payment gives an
        /// empty list. Only Category is null-checked, so ProductName, Quantity, UnitPrice and
        /// LineTotal must be present.
        /// </summary>
        public static List<SaleManagementItem> GetSaleManagementItems(long paymentId)
        {
            var rows = new List<SaleManagementItem>();
            using var c = new SqliteConnection(ConnectionString);
            c.Open();
            using var cmd = c.CreateCommand();
            cmd.CommandText = @"SELECT Id, PaymentId, ProductName, Category, Quantity, UnitPrice, LineTotal
FROM SaleItems
WHERE PaymentId=$paymentId
ORDER BY Id;";
            cmd.Parameters.AddWithValue("$paymentId", paymentId);
            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                rows.Add(new SaleManagementItem
                {
                    Id=r.GetInt64(0),
                    PaymentId=r.GetInt64(1),
                    ProductName=r.GetString(2),
                    Category=r.IsDBNull(3)?string.Empty:r.GetString(3),
                    Quantity=r.GetInt32(4),
                    UnitPrice=Convert.ToDecimal(r.GetDouble(5)),
                    LineTotal=Convert.ToDecimal(r.GetDouble(6))
                });
            }
            return rows;
        }

        /// <summary>
        /// Marks a payment deleted with the local time and the deleter's name instead of removing
        /// the row; a null deletedBy is stored as empty. The IsDeleted guard makes a repeated call
        /// change nothing. The method therefore returns true only for the call that actually
        /// flipped the row, and false for an unknown or already-deleted Id.
        /// </summary>
        public static bool SoftDeleteSale(long paymentId, string deletedBy)
        {
            using var c = new SqliteConnection(ConnectionString);
            c.Open();
            using var cmd = c.CreateCommand();
            cmd.CommandText = @"UPDATE Payments
SET IsDeleted=1, DeletedAt=$deletedAt, DeletedBy=$deletedBy
WHERE Id=$id AND IFNULL(IsDeleted,0)=0;";
            cmd.Parameters.AddWithValue("$deletedAt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            cmd.Parameters.AddWithValue("$deletedBy", deletedBy ?? string.Empty);
            cmd.Parameters.AddWithValue("$id", paymentId);
            return cmd.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Groups non-deleted payments in [from, to) by a display label. CARD splits by CardType
        /// into two fixed labels, CASH gets a third, and anything else keeps its raw PaymentMethod.
        /// For example, a CARD payment with an empty CardType falls through to ELSE and is reported
        /// as CARD. Sales sums BaseAmount and Tips sums TipAmount separately, so tips never inflate
        /// sales. The caller supplies the exact range, since from and to are used as given.
        /// </summary>
        public static List<PaymentMethodSalesRow> GetPaymentMethodSales(DateTime from, DateTime to)
        {
            var rows = new List<PaymentMethodSalesRow>();
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = @"SELECT
    CASE
        WHEN PaymentMethod='CARD' AND CardType='CREDIT' THEN '신용카드'
        WHEN PaymentMethod='CARD' AND CardType='DEBIT' THEN '직불카드'
        WHEN PaymentMethod='CASH' THEN '현금'
        ELSE PaymentMethod
    END AS PaymentType,
    COALESCE(SUM(BaseAmount),0) AS Sales,
    COALESCE(SUM(TipAmount),0) AS Tips,
    COUNT(*) AS Transactions
FROM Payments
WHERE IFNULL(IsDeleted,0)=0 AND datetime(CreatedAt) >= datetime($from) AND datetime(CreatedAt) < datetime($to)
GROUP BY PaymentType
ORDER BY PaymentType;";
            command.Parameters.AddWithValue("$from", from.ToString("yyyy-MM-dd HH:mm:ss"));
            command.Parameters.AddWithValue("$to", to.ToString("yyyy-MM-dd HH:mm:ss"));
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                rows.Add(new PaymentMethodSalesRow
                {
                    PaymentType = reader.IsDBNull(0) ? "" : reader.GetString(0),
                    Sales = reader.IsDBNull(1) ? 0 : Convert.ToDecimal(reader.GetDouble(1)),
                    Tips = reader.IsDBNull(2) ? 0 : Convert.ToDecimal(reader.GetDouble(2)),
                    Transactions = reader.IsDBNull(3) ? 0 : reader.GetInt32(3)
                });
            }
            return rows;
        }

        /// <summary>
        /// Totals quantity and line amount per product name over non-deleted payments in [from,
        /// to), most units first, with ties broken alphabetically. Unlike the other range queries,
        /// CreatedAt is compared as raw text here, so it matches correctly only when stored values
        /// share the parameters' yyyy-MM-dd HH:mm:ss layout.
        /// </summary>
        public static List<ProductSalesRow> GetProductSales(DateTime from, DateTime to)
        {
            var rows = new List<ProductSalesRow>();
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = @"SELECT s.ProductName, SUM(s.Quantity), SUM(s.LineTotal)
FROM SaleItems s
INNER JOIN Payments p ON p.Id=s.PaymentId
WHERE IFNULL(p.IsDeleted,0)=0 AND p.CreatedAt >= $from AND p.CreatedAt < $to
GROUP BY s.ProductName
ORDER BY SUM(s.Quantity) DESC, s.ProductName;";
            command.Parameters.AddWithValue("$from", from.ToString("yyyy-MM-dd HH:mm:ss"));
            command.Parameters.AddWithValue("$to", to.ToString("yyyy-MM-dd HH:mm:ss"));
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                // SUM over integer quantities comes back as a 64-bit value; Convert.ToInt32 throws
                // OverflowException if one product's total exceeds the int range.
                rows.Add(new ProductSalesRow
                {
                    ProductName = reader.GetString(0),
                    Quantity = Convert.ToInt32(reader.GetInt64(1)),
                    Sales = Convert.ToDecimal(reader.GetDouble(2))
                });
            }
            return rows;
        }

        /// <summary>
        /// Cria vendas de exemplo (mesas DEMO) para relatórios e BI quando ainda não foram criadas,
        /// ou as recria quando force é verdadeiro. Os itens usam nomes reais dos produtos seed para manter o BI coerente.
        /// </summary>
        public static void EnsureSampleSalesData(bool force = false)
        {
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();

            // Versão de seed: permite reinstalar os dados de exemplo em um banco existente
            // mesmo quando já existem pagamentos reais gravados.
            if (!force && GetSetting("SampleSalesSeededV2", "0") == "1") return;

            // All demo deletes and inserts share this transaction, so an exception before Commit
            // disposes it uncommitted and leaves no partial demo data.
            using var tx = connection.BeginTransaction();

            if (force)
            {
                // Items are deleted before payments because the item delete finds its targets
                // through the DEMO- payments; reversing the order would leave orphaned items.
                using var clean = connection.CreateCommand(); clean.Transaction=tx; clean.CommandText=@"DELETE FROM SaleItems
WHERE PaymentId IN (SELECT Id FROM Payments WHERE TableNumber LIKE 'DEMO-%');"; clean.ExecuteNonQuery();
                using var cleanPayments = connection.CreateCommand(); cleanPayments.Transaction=tx; cleanPayments.CommandText="DELETE FROM Payments WHERE TableNumber LIKE 'DEMO-%';"; cleanPayments.ExecuteNonQuery();
            }
            else
            {
                using var count = connection.CreateCommand();
                count.Transaction = tx;
                count.CommandText = "SELECT COUNT(*) FROM Payments WHERE TableNumber LIKE 'DEMO-%';";
                // Demo payments exist but the flag is unset: the flag is recorded and nothing is
                // inserted, so an unforced call never duplicates demo data.
                if (Convert.ToInt32(count.ExecuteScalar()) > 0) { tx.Commit(); SetSetting("SampleSalesSeededV2","1"); return; }
            }

            // A fixed seed makes every run generate the same sequence of sales, placed relative to
            // today.
            var rnd = new Random(20260912);
            var menu = new[]
            {
                ("Bulgogibap", "COMIDA", 150m),
                ("Kimchi Jjigae", "COMIDA", 180m),
                ("Bibimbap", "COMIDA", 190m),
                ("Tteokbokki", "COMIDA", 160m),
                ("Mandu", "COMIDA", 120m),
                ("Soju", "BEBIDA", 150m),
                ("Bebida Taro", "BEBIDA", 65m),
                ("Coca Cola", "BEBIDA", 45m)
            };

            // Covers thirty days: day 0 is 29 days ago and day 29 is today.
            var firstDay = DateTime.Today.AddDays(-29);

            for (var day = 0; day < 30; day++)
            {
                var saleDate = firstDay.AddDays(day);
                // Next(0,6) gives 0 to 5, so each day gets 4 to 9 payments.
                var transactions = 4 + rnd.Next(0, 6);

                for (var t = 0; t < transactions; t++)
                {
                    // Next(1,4) gives 1 to 3, so each sale has 2 to 4 lines. The same menu item
                    // can be drawn twice, producing two separate lines.
                    var lineCount = 1 + rnd.Next(1, 4);
                    var lines = new List<(string Name, string Category, int Qty, decimal Unit, decimal Total)>();
                    decimal sale = 0;
                    for (var i = 0; i < lineCount; i++)
                    {
                        var item = menu[rnd.Next(menu.Length)];
                        // Quantity is 1 to 3; for example, Kimchi Jjigae at 180 with quantity 2
                        // adds a 360 line to sale.
                        var qty = 1 + rnd.Next(0, 3);
                        var total = item.Item3 * qty;
                        sale += total;
                        lines.Add((item.Item1, item.Item2, qty, item.Item3, total));
                    }

                    // A single 0–99 roll picks both method and card type: 0–44 is cash (45%),
                    // 45–72 is debit (28%) and 73–99 is credit (27%).
                    var cardRoll = rnd.Next(100);
                    var method = cardRoll < 45 ? "CASH" : "CARD";
                    var cardType = method == "CARD" ? (cardRoll < 73 ? "DEBIT" : "CREDIT") : "";
                    // Card tips are 0, 5, 10 or 15 percent of the sale, rounded to cents; for
                    // example, 15 percent of 470 is 70.50. Cash tips are a flat 20 on a 25 percent
                    // roll, otherwise 0.
                    var tip = method == "CARD"
                        ? Math.Round(sale * (0.00m + rnd.Next(0, 4) * 0.05m), 2)
                        : (rnd.Next(100) < 25 ? 20m : 0m);
                    // Sale times fall between 12:00 and 21:59 on that day.
                    var createdAt = saleDate.AddHours(12 + rnd.Next(0, 10)).AddMinutes(rnd.Next(0, 60));

                    using var insert = connection.CreateCommand();
                    insert.Transaction = tx;
                    // last_insert_rowid() in the same command returns the new payment Id used to
                    // link its items. Cash is recorded as paid exactly with no change, and card
                    // payments record zero cash received.
                    insert.CommandText = @"INSERT INTO Payments (
    TableNumber, OrderGroupName, PaymentMethod, CardType,
    BaseAmount, TipAmount, TotalPaid, CashReceived, ChangeAmount, CreatedAt
)
VALUES (
    $table, 'DEMO', $method, $cardType,
    $base, $tip, $total, $cash, $change, $createdAt
);
SELECT last_insert_rowid();";
                    // Next(1,15) gives 1 to 14, so tables run from DEMO-2 to DEMO-15. The DEMO-
                    // prefix is what the cleanup and count queries match.
                    insert.Parameters.AddWithValue("$table", $"DEMO-{1 + rnd.Next(1, 15)}");
                    insert.Parameters.AddWithValue("$method", method);
                    insert.Parameters.AddWithValue("$cardType", cardType);
                    insert.Parameters.AddWithValue("$base", Convert.ToDouble(sale));
                    insert.Parameters.AddWithValue("$tip", Convert.ToDouble(tip));
                    insert.Parameters.AddWithValue("$total", Convert.ToDouble(sale + tip));
                    insert.Parameters.AddWithValue("$cash", method == "CASH" ? Convert.ToDouble(sale + tip) : 0.0);
                    insert.Parameters.AddWithValue("$change", 0.0);
                    insert.Parameters.AddWithValue("$createdAt", createdAt.ToString("yyyy-MM-dd HH:mm:ss"));
                    var paymentId = Convert.ToInt64(insert.ExecuteScalar());

                    foreach (var line in lines)
                    {
                        using var item = connection.CreateCommand();
                        item.Transaction = tx;
                        item.CommandText = @"INSERT INTO SaleItems(PaymentId, ProductName, Category, Quantity, UnitPrice, LineTotal)
VALUES($paymentId, $name, $category, $quantity, $unitPrice, $lineTotal);";
                        item.Parameters.AddWithValue("$paymentId", paymentId);
                        item.Parameters.AddWithValue("$name", line.Name);
                        item.Parameters.AddWithValue("$category", line.Category);
                        item.Parameters.AddWithValue("$quantity", line.Qty);
                        item.Parameters.AddWithValue("$unitPrice", Convert.ToDouble(line.Unit));
                        item.Parameters.AddWithValue("$lineTotal", Convert.ToDouble(line.Total));
                        item.ExecuteNonQuery();
                    }
                }
            }

            // The flag is set only after the commit succeeds, so a rolled-back seed is attempted
            // again on the next call.
            tx.Commit();
            SetSetting("SampleSalesSeededV2", "1");
        }
        /// <summary>
        /// Writes a full copy of the live database to destination, creating its folder and
        /// replacing any existing file. It then runs integrity_check on the copy and throws
        /// InvalidDataException unless the first result is ok. An empty or whitespace path throws
        /// ArgumentException before any file is touched.
        /// </summary>
        public static void BackupDatabase(string destination)
        {
            if (string.IsNullOrWhiteSpace(destination))
                throw new ArgumentException("Backup destination is required.", nameof(destination));

            var directory = Path.GetDirectoryName(destination);
            if (!string.IsNullOrWhiteSpace(directory))
                Directory.CreateDirectory(directory);

            if (File.Exists(destination))
                File.Delete(destination);

            using var source = new SqliteConnection(ConnectionString);
            source.Open();
            // Not pooled: a pooled connection would keep the backup file open after this backup
            using var target = new SqliteConnection("Data Source=" + destination + ";Pooling=False");
            target.Open();
            // Uses SQLite's backup API on the open source connection, copying database pages
            // rather than the file on disk.
            source.BackupDatabase(target);

            using var check = target.CreateCommand();
            check.CommandText = "PRAGMA integrity_check;";
            var result = Convert.ToString(check.ExecuteScalar());
            if (!string.Equals(result, "ok", StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Backup integrity check failed: " + result);
        }
        /// <summary>
        /// Checks source with integrity_check over a read-only connection, so a damaged file throws
        /// before the live database is touched. It then saves the current database as
        /// restaurantpos_before_restore.db, replacing any earlier one, copies source over
        /// DatabasePath through a temp file, and finally calls Initialize.
        /// </summary>
        public static void RestoreDatabase(string source)
        {
            if (!File.Exists(source)) throw new FileNotFoundException("Database file not found.", source);
            using (var check = new SqliteConnection("Data Source=" + source + ";Mode=ReadOnly"))
            {
                check.Open();
                using var c = check.CreateCommand();
                c.CommandText = "PRAGMA integrity_check;";
                string result = Convert.ToString(c.ExecuteScalar());
                if (!string.Equals(result, "ok", StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException("Database integrity check failed: " + result);
            }
            Directory.CreateDirectory(DatabaseDirectory);
            string preRestore = Path.Combine(DatabaseDirectory, "restaurantpos_before_restore.db");
            // The safety copy is taken only when a live database file exists; a fresh install has
            // nothing to preserve.
            if (File.Exists(DatabasePath))
            {
                if (File.Exists(preRestore)) File.Delete(preRestore);
                using var current = new SqliteConnection(ConnectionString);
                current.Open();
                using var dest = new SqliteConnection("Data Source=" + preRestore);
                dest.Open();
                current.BackupDatabase(dest);
            }
            // Pooled connections keep the files open, which Windows refuses to overwrite
            SqliteConnection.ClearAllPools();
            string temp = Path.Combine(DatabaseDirectory, "restaurantpos_restore_tmp.db");
            if (File.Exists(temp)) File.Delete(temp);
            File.Copy(source, temp, true);
            // These side files belong to the database being replaced, so they are removed before
            // the restored file takes its name.
            foreach (string extra in new[] { "-wal", "-shm", "-journal" })
            {
                string path = DatabasePath + extra;
                if (File.Exists(path)) File.Delete(path);
            }
            File.Copy(temp, DatabasePath, true);
            File.Delete(temp);
            // Initialize runs after the copy, so it operates on the restored file.
            Initialize();
        }
        /// <summary>
        /// Appends one audit row stamped with local time. Any null argument is stored as an empty
        /// string, so this method never writes NULL into these columns.
        /// </summary>
        public static void AddAudit(string employee, string action, string table, string details)
        {
            using var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            using var c = connection.CreateCommand();
            c.CommandText = "INSERT INTO AuditLogs(CreatedAt,Employee,Action,TableNumber,Details) VALUES($d,$e,$a,$t,$x)";
            c.Parameters.AddWithValue("$d", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            c.Parameters.AddWithValue("$e", employee ?? "");
            c.Parameters.AddWithValue("$a", action ?? "");
            c.Parameters.AddWithValue("$t", table ?? "");
            c.Parameters.AddWithValue("$x", details ?? "");
            c.ExecuteNonQuery();
        }
    }
}
