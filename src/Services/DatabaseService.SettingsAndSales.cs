/*
 * Reads and writes the app's SQLite data: key-value settings, admin and user password checks,
 * payments with their sold lines, business sessions (shifts), the table layout and the menu. Every
 * public method opens its own connection from ConnectionString and disposes it before returning.
 * The one exception is SetSetting, which can reuse a caller's connection. Payments and sessions
 * are tied together only by time: a session summary adds up the Payments whose CreatedAt falls
 * between the session's OpenedAt and now. For that reason, both sides write timestamps in the same
 * "yyyy-MM-dd HH:mm:ss" text form.
 */
using System.Data;
using System.Globalization;
using System.Security.Cryptography;
using Microsoft.Data.Sqlite;
using RestaurantPOS.Models;

namespace RestaurantPOS.Services;

public static partial class DatabaseService
{
    // ------------------------------------------------------------------
    // Application settings
    // ------------------------------------------------------------------

    public static void SetSetting(string key, string value, SqliteConnection? existingConnection = null)
    {
        // When the caller passes a connection, the caller owns it and it is left open. Only a
        // connection created here is opened and then disposed, through ownedConnection; a null
        // using-variable disposes nothing.
        bool ownConnection = existingConnection == null;
        var connection = existingConnection ?? new SqliteConnection(ConnectionString);
        using var ownedConnection = ownConnection ? connection : null;
        if (ownConnection)
            connection.Open();

        using var command = connection.CreateCommand();

        // This is an upsert, so it needs a unique constraint on AppSettings.Key. A second call
        // with the same key overwrites the value instead of adding a row.
        command.CommandText =
        @"INSERT INTO AppSettings(Key, Value) VALUES($key, $value)
ON CONFLICT(Key) DO UPDATE SET Value=excluded.Value;";

        command.Parameters.AddWithValue("$key", key);
        // A null value is stored as an empty string, so a read never gets a database NULL back for
        // this key.
        command.Parameters.AddWithValue("$value", value ?? string.Empty);

        command.ExecuteNonQuery();
    }
    public static bool ValidateAdmin(string id, string password)
    {
        // If a setting is missing, GetSetting falls back to the built-in default, so the check
        // still works before any admin has been saved.
        var savedId = GetSetting("AdminId", "admin");
        var savedPassword = GetSetting("AdminPassword", "12345");

        // The typed password is also passed as earlierForm. An admin password saved before
        // hashing, in plain text, is therefore matched by direct equality, and a hashed one goes
        // through PBKDF2.
        return id == savedId && VerifyPassword(password, savedPassword, password);
    }

    // A password is kept as PBKDF2 with a salt of its own: "PBKDF2$iterations$salt$hash"
    public static string HashPassword(string password)
    {
        const int iterations = 100000;
        // Each call draws a fresh 16-byte random salt, so hashing the same password twice gives
        // two different strings. Both still verify.
        byte[] salt = RandomNumberGenerator.GetBytes(16);
        byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA256, 32);
        // Base64 output never contains '$', so the string always splits into exactly four parts.
        // For example, it becomes "PBKDF2$100000$" plus a 24-character salt, then '$' and a
        // 44-character hash (16 and 32 bytes in Base64).
        return $"PBKDF2${iterations}${Convert.ToBase64String(salt)}${Convert.ToBase64String(hash)}";
    }

    // A value saved before passwords were kept this way is compared with the password in the form it was saved in:
    // the admin password as typed, a POS user's as its unsalted SHA-256
    public static bool VerifyPassword(string password, string stored, string earlierForm)
    {
        // Any stored value that does not split into four parts starting with "PBKDF2" counts as
        // the earlier form and is compared as plain text.
        string[] parts = stored.Split('$');
        if (parts.Length != 4 || parts[0] != "PBKDF2")
            return stored == earlierForm;
        // The iteration count is read from the stored string, not from HashPassword's constant.
        // Hashes made with an older count stay verifiable if that constant changes. A malformed
        // count or Base64 segment throws instead of returning false.
        byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(parts[2]), int.Parse(parts[1], CultureInfo.InvariantCulture), HashAlgorithmName.SHA256, 32);
        // FixedTimeEquals compares both 32-byte arrays fully, no matter where the first difference
        // is.
        return CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String(parts[3]));
    }

    public static double GetIvaPercent()
    {
        // A missing or unparsable setting both yield 16. A stored "16.5" parses with the invariant
        // '.' decimal separator.
        return double.TryParse(GetSetting("IvaPercent", "16"), NumberStyles.Any, CultureInfo.InvariantCulture, out var value)
            ? value
            : 16;
    }

    public static bool GetAutoOpenCashDrawer()
    {
        // The drawer opens automatically by default. Only the exact text "1" counts as on, so
        // "true" or "yes" turns it off.
        return GetSetting("AutoOpenCashDrawer", "1") == "1";
    }
    // ------------------------------------------------------------------
    // Synchronous sales and payment records
    // ------------------------------------------------------------------

    public static long SavePayment(PaymentRecord payment, IEnumerable<OrderItem>? items = null)
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        // The payment and all its sale lines are committed together. If any insert throws, the
        // transaction is disposed uncommitted and none of the rows are kept.
        using var transaction = connection.BeginTransaction();

        using (SqliteCommand command = connection.CreateCommand())
        {
            command.Transaction = transaction;

            // last_insert_rowid() runs in the same command and connection, so it returns the Id of
            // the payment row just inserted.
            command.CommandText =
                @"INSERT INTO Payments (
    TableNumber, OrderGroupName, PaymentMethod, CardType,
    BaseAmount, TipAmount, TotalPaid, CashReceived, ChangeAmount, PosUserId, PosUserName, CreatedAt
)
VALUES (
    $tableNumber, $orderGroupName, $paymentMethod, $cardType,
    $baseAmount, $tipAmount, $totalPaid, $cashReceived, $changeAmount, $posUserId, $posUserName, $createdAt
);
SELECT last_insert_rowid();";

            command.Parameters.AddWithValue("$tableNumber", payment.TableNumber);
            command.Parameters.AddWithValue("$orderGroupName", payment.OrderGroupName);
            command.Parameters.AddWithValue("$paymentMethod", payment.PaymentMethod);
            command.Parameters.AddWithValue("$cardType", payment.CardType);
            // Money is held as decimal in the models but stored as SQLite REAL. Readers convert it
            // back with Convert.ToDecimal(GetDouble).
            command.Parameters.AddWithValue("$baseAmount", Convert.ToDouble(payment.BaseAmount));
            command.Parameters.AddWithValue("$tipAmount", Convert.ToDouble(payment.TipAmount));
            command.Parameters.AddWithValue("$totalPaid", Convert.ToDouble(payment.TotalPaid));
            command.Parameters.AddWithValue("$cashReceived", Convert.ToDouble(payment.CashReceived));
            command.Parameters.AddWithValue("$changeAmount", Convert.ToDouble(payment.ChangeAmount));
            command.Parameters.AddWithValue("$posUserId", payment.PosUserId);
            command.Parameters.AddWithValue("$posUserName", payment.PosUserName ?? string.Empty);
            // This text form is what the session summary's datetime() comparisons rely on. A
            // payment saved in another format would not be counted in a session.
            command.Parameters.AddWithValue("$createdAt", payment.CreatedAt.ToString("yyyy-MM-dd HH:mm:ss"));

            long paymentId = Convert.ToInt64(command.ExecuteScalar());

            // With null or empty items, only the payment row is written.
            if (items != null)
            {
                foreach (OrderItem item in items)
                {
                    using SqliteCommand itemCommand = connection.CreateCommand();
                    // Each line command must join the open transaction. Without that, it would run
                    // outside the rollback unit of the payment.
                    itemCommand.Transaction = transaction;
                    itemCommand.CommandText =
                        @"INSERT INTO SaleItems(PaymentId, ProductName, Category, Quantity, UnitPrice, LineTotal)
VALUES($paymentId, $name, $category, $quantity, $unitPrice, $lineTotal);";

                    // Each SaleItems row points back to the payment through the Id returned above.
                    itemCommand.Parameters.AddWithValue("$paymentId", paymentId);
                    itemCommand.Parameters.AddWithValue("$name", item.ProductName);
                    itemCommand.Parameters.AddWithValue("$category", item.Category ?? string.Empty);
                    itemCommand.Parameters.AddWithValue("$quantity", item.Quantity);
                    itemCommand.Parameters.AddWithValue("$unitPrice", Convert.ToDouble(item.UnitPrice));
                    itemCommand.Parameters.AddWithValue("$lineTotal", Convert.ToDouble(item.Total));
                    itemCommand.ExecuteNonQuery();
                }
            }

            transaction.Commit();
            return paymentId;
        }
    }

    public static BusinessSessionRecord? GetOpenBusinessSession()
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using SqliteCommand command = connection.CreateCommand();
        command.CommandText =
            @"SELECT Id, BusinessDate, OpenedAt, ClosedAt, OpeningCash,
       CashSales, CreditSales, DebitSales, OtherSales,
       CashTips, CardTips, TotalSales, ExpectedCash,
       ActualCash, Difference, OpenedBy, ClosedBy, Status
FROM BusinessSessions
WHERE Status='OPEN'
ORDER BY Id DESC
LIMIT 1;";

        using SqliteDataReader reader = command.ExecuteReader();
        // The query returns at most one row: the OPEN session with the highest Id. If several
        // sessions were left OPEN, the newest one wins.
        if (!reader.Read())
            return null;

        // The SELECT column order must match the ordinals that ReadBusinessSession reads.
        return ReadBusinessSession(reader);
    }

    public static BusinessSessionRecord? GetBusinessSession(long id)
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using SqliteCommand command = connection.CreateCommand();
        command.CommandText =
            @"SELECT Id, BusinessDate, OpenedAt, ClosedAt, OpeningCash,
       CashSales, CreditSales, DebitSales, OtherSales,
       CashTips, CardTips, TotalSales, ExpectedCash,
       ActualCash, Difference, OpenedBy, ClosedBy, Status
FROM BusinessSessions
WHERE Id=$id
LIMIT 1;";
        command.Parameters.AddWithValue("$id", id);
        using SqliteDataReader reader = command.ExecuteReader();
        // Returns null when no session has this Id, whatever its status.
        return reader.Read() ? ReadBusinessSession(reader) : null;
    }

    public static long OpenBusinessSession(decimal openingCash, string adminId)
    {
        // Opening is refused while any session is OPEN. Callers have to close the current session
        // before starting another.
        if (GetOpenBusinessSession() != null)
            throw new InvalidOperationException("이미 영업 중인 세션이 있습니다.");

        // Both BusinessDate and OpenedAt come from one local clock reading, so they agree. A
        // session opened after midnight carries the new day's date.
        DateTime now = DateTime.Now;
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using SqliteCommand command = connection.CreateCommand();
        command.CommandText =
            @"INSERT INTO BusinessSessions(
    BusinessDate, OpenedAt, OpeningCash, OpenedBy, Status
)
VALUES($date, $openedAt, $openingCash, $openedBy, 'OPEN');
SELECT last_insert_rowid();";
        command.Parameters.AddWithValue("$date", now.ToString("yyyy-MM-dd"));
        command.Parameters.AddWithValue("$openedAt", now.ToString("yyyy-MM-dd HH:mm:ss"));
        command.Parameters.AddWithValue("$openingCash", Convert.ToDouble(openingCash));
        command.Parameters.AddWithValue("$openedBy", adminId ?? string.Empty);
        // The returned value is the new session's Id, from last_insert_rowid().
        return Convert.ToInt64(command.ExecuteScalar());
    }

    public static BusinessSessionSummary? GetOpenBusinessSessionSummary()
    {
        BusinessSessionRecord? record = GetOpenBusinessSession();
        if (record == null)
            return null;

        // The summary is built live from Payments, not from the session's stored totals. Those
        // totals are filled in only by CloseBusinessSession.
        var summary = new BusinessSessionSummary
        {
            SessionId = record.Id,
            BusinessDate = record.BusinessDate,
            OpenedAt = record.OpenedAt,
            OpeningCash = record.OpeningCash
        };

        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using SqliteCommand command = connection.CreateCommand();
        // An aggregate with no GROUP BY always returns one row, and COALESCE turns sums over no
        // payments into 0. Example: one CASH payment (base 50, tip 5) and one CARD/CREDIT payment
        // (base 80, tip 10) give CashSales 50, CreditSales 80, CashTips 5, CardTips 10, TotalSales
        // 130 and 2 transactions. A CARD payment with any other CardType, or any non-cash,
        // non-card method, lands in OtherSales. TotalSales leaves tips out.
        command.CommandText =
            @"SELECT
    COALESCE(SUM(CASE WHEN PaymentMethod='CASH' THEN BaseAmount ELSE 0 END),0),
    COALESCE(SUM(CASE WHEN PaymentMethod='CARD' AND CardType='CREDIT' THEN BaseAmount ELSE 0 END),0),
    COALESCE(SUM(CASE WHEN PaymentMethod='CARD' AND CardType='DEBIT' THEN BaseAmount ELSE 0 END),0),
    COALESCE(SUM(CASE
        WHEN PaymentMethod='CASH' THEN 0
        WHEN PaymentMethod='CARD' AND CardType IN ('CREDIT','DEBIT') THEN 0
        ELSE BaseAmount
    END),0),
    COALESCE(SUM(CASE WHEN PaymentMethod='CASH' THEN TipAmount ELSE 0 END),0),
    COALESCE(SUM(CASE WHEN PaymentMethod='CARD' THEN TipAmount ELSE 0 END),0),
    COALESCE(SUM(BaseAmount),0),
    COUNT(*)
FROM Payments
WHERE datetime(CreatedAt) >= datetime($openedAt)
  AND datetime(CreatedAt) <= datetime($now);";
        // The window is inclusive at both ends and accurate to the second. Payments made before
        // OpenedAt, or after this moment, are not counted.
        command.Parameters.AddWithValue("$openedAt", summary.OpenedAt.ToString("yyyy-MM-dd HH:mm:ss"));
        command.Parameters.AddWithValue("$now", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

        using SqliteDataReader reader = command.ExecuteReader();
        if (reader.Read())
        {
            summary.CashSales = reader.IsDBNull(0) ? 0 : Convert.ToDecimal(reader.GetDouble(0));
            summary.CreditSales = reader.IsDBNull(1) ? 0 : Convert.ToDecimal(reader.GetDouble(1));
            summary.DebitSales = reader.IsDBNull(2) ? 0 : Convert.ToDecimal(reader.GetDouble(2));
            summary.OtherSales = reader.IsDBNull(3) ? 0 : Convert.ToDecimal(reader.GetDouble(3));
            summary.CashTips = reader.IsDBNull(4) ? 0 : Convert.ToDecimal(reader.GetDouble(4));
            summary.CardTips = reader.IsDBNull(5) ? 0 : Convert.ToDecimal(reader.GetDouble(5));
            summary.TotalSales = reader.IsDBNull(6) ? 0 : Convert.ToDecimal(reader.GetDouble(6));
            summary.Transactions = reader.IsDBNull(7) ? 0 : reader.GetInt32(7);
        }

        // ExpectedCash is the opening cash plus cash sales, plus cash tips, plus the value
        // GetCashMovementNet gives for the opening time. Card amounts never count toward the
        // drawer. With opening cash 100 and the example above, the result is 155 plus that value.
        summary.ExpectedCash = summary.OpeningCash + summary.CashSales + summary.CashTips + GetCashMovementNet(summary.OpenedAt);
        return summary;
    }

    public static BusinessSessionRecord CloseBusinessSession(decimal actualCash, string adminId)
    {
        // The totals are recalculated at the moment of closing, so the stored snapshot covers
        // payments up to this call. Throws when no session is open.
        BusinessSessionSummary summary = GetOpenBusinessSessionSummary()
                                         ?? throw new InvalidOperationException("영업 중인 세션이 없습니다.");
        // A positive difference means more cash was counted than expected. Counting 150 against an
        // expected 155 stores -5.
        decimal difference = actualCash - summary.ExpectedCash;
        DateTime now = DateTime.Now;

        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using SqliteCommand command = connection.CreateCommand();
        command.CommandText =
            @"UPDATE BusinessSessions SET
    ClosedAt=$closedAt,
    CashSales=$cashSales,
    CreditSales=$creditSales,
    DebitSales=$debitSales,
    OtherSales=$otherSales,
    CashTips=$cashTips,
    CardTips=$cardTips,
    TotalSales=$totalSales,
    ExpectedCash=$expectedCash,
    ActualCash=$actualCash,
    Difference=$difference,
    ClosedBy=$closedBy,
    Status='CLOSED'
WHERE Id=$id;";
        command.Parameters.AddWithValue("$closedAt", now.ToString("yyyy-MM-dd HH:mm:ss"));
        command.Parameters.AddWithValue("$cashSales", Convert.ToDouble(summary.CashSales));
        command.Parameters.AddWithValue("$creditSales", Convert.ToDouble(summary.CreditSales));
        command.Parameters.AddWithValue("$debitSales", Convert.ToDouble(summary.DebitSales));
        command.Parameters.AddWithValue("$otherSales", Convert.ToDouble(summary.OtherSales));
        command.Parameters.AddWithValue("$cashTips", Convert.ToDouble(summary.CashTips));
        command.Parameters.AddWithValue("$cardTips", Convert.ToDouble(summary.CardTips));
        command.Parameters.AddWithValue("$totalSales", Convert.ToDouble(summary.TotalSales));
        command.Parameters.AddWithValue("$expectedCash", Convert.ToDouble(summary.ExpectedCash));
        command.Parameters.AddWithValue("$actualCash", Convert.ToDouble(actualCash));
        command.Parameters.AddWithValue("$difference", Convert.ToDouble(difference));
        command.Parameters.AddWithValue("$closedBy", adminId ?? string.Empty);
        command.Parameters.AddWithValue("$id", summary.SessionId);
        // This UPDATE writes the final totals and sets the status to CLOSED. After it,
        // GetOpenBusinessSession no longer returns this session, and a new session can be opened.
        command.ExecuteNonQuery();

        // The session is read back from the database, so the caller gets the values exactly as
        // stored, including the REAL round-trip.
        return GetBusinessSession(summary.SessionId)
               ?? throw new InvalidOperationException("마감 기록을 다시 불러오지 못했습니다.");
    }

    /// <summary>
    /// Reads by column position, so it only suits queries whose columns follow the order used in
    /// the two session SELECTs. OpenedAt must be present. Every other nullable column maps to 0,
    /// null or an empty string.
    /// </summary>
    private static BusinessSessionRecord ReadBusinessSession(SqliteDataReader reader)
    {
        return new BusinessSessionRecord
        {
            Id = reader.GetInt64(0),
            BusinessDate = reader.GetString(1),
            OpenedAt = DateTime.Parse(reader.GetString(2), CultureInfo.InvariantCulture),
            ClosedAt = reader.IsDBNull(3) ? null : DateTime.Parse(reader.GetString(3), CultureInfo.InvariantCulture),
            OpeningCash = reader.IsDBNull(4) ? 0 : Convert.ToDecimal(reader.GetDouble(4)),
            CashSales = reader.IsDBNull(5) ? 0 : Convert.ToDecimal(reader.GetDouble(5)),
            CreditSales = reader.IsDBNull(6) ? 0 : Convert.ToDecimal(reader.GetDouble(6)),
            DebitSales = reader.IsDBNull(7) ? 0 : Convert.ToDecimal(reader.GetDouble(7)),
            OtherSales = reader.IsDBNull(8) ? 0 : Convert.ToDecimal(reader.GetDouble(8)),
            CashTips = reader.IsDBNull(9) ? 0 : Convert.ToDecimal(reader.GetDouble(9)),
            CardTips = reader.IsDBNull(10) ? 0 : Convert.ToDecimal(reader.GetDouble(10)),
            TotalSales = reader.IsDBNull(11) ? 0 : Convert.ToDecimal(reader.GetDouble(11)),
            ExpectedCash = reader.IsDBNull(12) ? 0 : Convert.ToDecimal(reader.GetDouble(12)),
            ActualCash = reader.IsDBNull(13) ? 0 : Convert.ToDecimal(reader.GetDouble(13)),
            Difference = reader.IsDBNull(14) ? 0 : Convert.ToDecimal(reader.GetDouble(14)),
            OpenedBy = reader.IsDBNull(15) ? string.Empty : reader.GetString(15),
            ClosedBy = reader.IsDBNull(16) ? string.Empty : reader.GetString(16),
            Status = reader.IsDBNull(17) ? string.Empty : reader.GetString(17)
        };
    }

    // ------------------------------------------------------------------
    // Restaurant layout and menu
    // ------------------------------------------------------------------

    public static List<TableConfig> LoadTableConfigs()
    {
        var result = new List<TableConfig>();
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        // Rows are grouped by area and then kept in creation order within each area.
        command.CommandText = "SELECT Id, TableNumber, X, Y, Width, Height, ShapeType, AreaName FROM TableConfigs ORDER BY AreaName, Id;";
        using SqliteDataReader reader = command.ExecuteReader();
        while (reader.Read())
        {
            result.Add(new TableConfig
            {
                Id = reader.GetInt64(0), TableNumber = reader.GetString(1),
                X = reader.GetDouble(2), Y = reader.GetDouble(3),
                Width = reader.GetDouble(4), Height = reader.GetDouble(5),
                ShapeType = reader.IsDBNull(6) ? "RECTANGLE" : reader.GetString(6),
                AreaName = reader.IsDBNull(7) ? "1층" : reader.GetString(7)
            });
        }
        return result;
    }

    public static void SaveTableConfigs(IEnumerable<TableConfig> items)
    {
        // The list is materialized once because it is walked twice and its items are changed. A
        // new row's Id is written back into the item, so the second pass treats it as kept.
        var list = items.ToList();
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var transaction = connection.BeginTransaction();
        foreach (var item in list)
        {
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            // An Id above 0 means the row already exists. An item whose positive Id no longer has
            // a row updates nothing and is not inserted again.
            if (item.Id > 0)
            {
                command.CommandText = @"UPDATE TableConfigs
   SET TableNumber=$n, X=$x, Y=$y, Width=$w, Height=$h,
       ShapeType=$s, AreaName=$a
 WHERE Id=$id;";
                command.Parameters.AddWithValue("$id", item.Id);
            }
            else
            {
                command.CommandText = @"INSERT INTO TableConfigs(TableNumber,X,Y,Width,Height,ShapeType,AreaName)
VALUES($n,$x,$y,$w,$h,$s,$a);
SELECT last_insert_rowid();";
            }
            command.Parameters.AddWithValue("$n", item.TableNumber);
            command.Parameters.AddWithValue("$x", item.X);
            command.Parameters.AddWithValue("$y", item.Y);
            command.Parameters.AddWithValue("$w", item.Width);
            command.Parameters.AddWithValue("$h", item.Height);
            command.Parameters.AddWithValue("$s", item.ShapeType ?? "RECTANGLE");
            command.Parameters.AddWithValue("$a", item.AreaName ?? "1층");
            if (item.Id <= 0)
                item.Id = Convert.ToInt64(command.ExecuteScalar(), System.Globalization.CultureInfo.InvariantCulture);
            else
                command.ExecuteNonQuery();
        }

        // After this save the table holds exactly the given list. Any stored table missing from it
        // is deleted, and an empty list deletes every table.
        var keepIds = list.Where(x => x.Id > 0).Select(x => x.Id).ToHashSet();
        using (var command = connection.CreateCommand())
        {
            command.Transaction = transaction;
            command.CommandText = "SELECT Id FROM TableConfigs;";
            using SqliteDataReader reader = command.ExecuteReader();
            var dbIds = new List<long>();
            while (reader.Read()) dbIds.Add(reader.GetInt64(0));
            // All Ids are collected and the reader is closed before any delete runs, so the
            // deletes do not change the result set being read.
            reader.Close();
            foreach (var id in dbIds.Where(id => !keepIds.Contains(id)))
            {
                using var delete = connection.CreateCommand();
                delete.Transaction = transaction;
                delete.CommandText = "DELETE FROM TableConfigs WHERE Id=$id;";
                delete.Parameters.AddWithValue("$id", id);
                delete.ExecuteNonQuery();
                // Removing a table also removes its open orders in the same transaction, which
                // leaves no OpenOrders row pointing at a missing table.
                using var deleteOpen = connection.CreateCommand();
                deleteOpen.Transaction = transaction;
                deleteOpen.CommandText = "DELETE FROM OpenOrders WHERE TableId=$id;";
                deleteOpen.Parameters.AddWithValue("$id", id);
                deleteOpen.ExecuteNonQuery();
            }
        }
        transaction.Commit();
    }

    public static List<MenuCategoryConfig> LoadMenuCategories()
    {
        var result = new List<MenuCategoryConfig>();
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        // These columns are read without a null check, so Name, SortOrder, IvaApplicable and
        // PrinterTarget must all hold values. Any nonzero IvaApplicable counts as true.
        command.CommandText = "SELECT Id, Name, SortOrder, IvaApplicable, PrinterTarget FROM MenuCategories ORDER BY SortOrder, Id;";
        using SqliteDataReader reader = command.ExecuteReader();
        while (reader.Read())
        {
            result.Add(new MenuCategoryConfig
            {
                Id = reader.GetInt64(0),
                Name = reader.GetString(1),
                SortOrder = reader.GetInt32(2),
                IvaApplicable = reader.GetInt32(3) != 0,
                PrinterTarget = reader.GetString(4)
            });
        }
        return result;
    }

    public static List<MenuItemConfig> LoadMenuItems()
    {
        var result = new List<MenuItemConfig>();
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        // Hidden items are returned as well, with IsVisible false. Filtering them out is left to
        // the caller. The price is read as REAL and converted to decimal.
        command.CommandText = "SELECT Id, Name, CategoryName, Price, PrinterTarget, IvaApplicable, IsVisible FROM MenuItems ORDER BY CategoryName, Id;";
        using SqliteDataReader reader = command.ExecuteReader();
        while (reader.Read())
        {
            result.Add(new MenuItemConfig
            {
                Id = reader.GetInt64(0), Name = reader.GetString(1), CategoryName = reader.GetString(2),
                Price = Convert.ToDecimal(reader.GetDouble(3)), PrinterTarget = reader.GetString(4),
                IvaApplicable = reader.GetInt32(5) != 0, IsVisible = reader.GetInt32(6) != 0
            });
        }
        return result;
    }
}
