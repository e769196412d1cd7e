/*
 * Reads and writes a SQLite database for vacation plans, employee terminations, expense templates
 * and entries, daily sales totals, and POS users with four-digit PIN login. Each method opens its
 * own connection from ConnectionString and disposes it before returning, so the methods share no
 * state beyond that string. Dates are stored as "yyyy-MM-dd" text and timestamps as "yyyy-MM-dd
 * HH:mm:ss" text, so the text comparisons in WHERE clauses follow calendar order, and values are
 * parsed back with the invariant culture. Money is written as double and read back through
 * Convert.ToDecimal. Only ProcessTermination and SaveExpenseTemplates group their writes in a
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.Data.Sqlite;
using RestaurantPOS.Models;

namespace RestaurantPOS.Services;

public static partial class DatabaseService
{
    /// <summary>
    /// Lists every vacation day on or after fromDate for active employees, with the employee's name
    /// from the join, ordered by date and then by name. An employee marked inactive by
    /// ProcessTermination drops out of this list even if their vacation rows remain.
    /// </summary>
    public static List<VacationPlanOverviewRow> GetAllPlannedVacations(DateTime fromDate)
    {
        List<VacationPlanOverviewRow> result = new List<VacationPlanOverviewRow>();

        using (SqliteConnection connection = new SqliteConnection(ConnectionString))
        {
            connection.Open();

            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText =
                    @"SELECT v.EmployeeId, e.Name, v.VacationDate
FROM EmployeeVacationDates v
JOIN Employees e ON e.Id=v.EmployeeId
WHERE v.VacationDate >= $from AND e.IsActive=1
ORDER BY v.VacationDate, e.Name;";

                // Only the date part is sent, so a fromDate with any time of day still includes
                // vacations on that same day.
                command.Parameters.AddWithValue(
                    "$from",
                    fromDate.ToString("yyyy-MM-dd"));

                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Columns are read by position and must match the SELECT order; a stored
                        // date that does not parse throws and aborts the whole list.
                        result.Add(new VacationPlanOverviewRow
                        {
                            EmployeeId = reader.GetInt64(0),
                            EmployeeName = reader.GetString(1),
                            VacationDate = DateTime.Parse(
                                reader.GetString(2),
                                System.Globalization.CultureInfo.InvariantCulture)
                        });
                    }

                    return result;
                }
            }
        }
    }

    /// <summary>
    /// Records a termination in two steps: it marks the employee inactive and sets the termination
    /// date, then inserts a row holding the employee's details and each settlement amount from the
    /// calculation. Reason is always written as 'VOLUNTARY'.
    /// </summary>
    public static void ProcessTermination(
    EmployeeConfig employee,
    TerminationCalculation calculation,
    string processedBy)
    {
        using (SqliteConnection connection = new SqliteConnection(ConnectionString))
        {
            connection.Open();

            // Both statements run in one transaction; if the insert throws, the transaction is
            // disposed without Commit and the employee update is rolled back as well.
            using (SqliteTransaction transaction = connection.BeginTransaction())
            {
                using (SqliteCommand updateCommand = connection.CreateCommand())
                {
                    updateCommand.Transaction = transaction;
                    updateCommand.CommandText =
                        @"UPDATE Employees
SET IsActive=0, TerminationDate=$date
WHERE Id=$id;";
                    updateCommand.Parameters.AddWithValue(
                        "$date",
                        calculation.TerminationDate.ToString("yyyy-MM-dd"));
                    updateCommand.Parameters.AddWithValue(
                        "$id",
                        employee.Id);
                    // An Id that matches no employee updates zero rows without error, and the
                    // termination row is still inserted.
                    updateCommand.ExecuteNonQuery();
                }

                using (SqliteCommand insertCommand = connection.CreateCommand())
                {
                    insertCommand.Transaction = transaction;
                    insertCommand.CommandText =
                        @"INSERT INTO EmployeeTerminations(
    EmployeeId, EmployeeName, StartDate, TerminationDate, ProcessedAt,
    WeeklyPay, PendingWage, AguinaldoProportional, VacationPay,
    VacationPremium, SeniorityPremium, FiniquitoTotal, GrandTotal,
    Reason, ProcessedBy
)
VALUES(
    $eid,$name,$start,$term,$processed,$weekly,$wage,$aguinaldo,$vacpay,
    $vacpremium,$seniority,$finiquito,$grand,'VOLUNTARY',$by
);";
                    // Name, start date and weekly pay are copied from the passed object into the
                    // row, so the record keeps these values even if the employee row changes
                    // later.
                    insertCommand.Parameters.AddWithValue("$eid", employee.Id);
                    insertCommand.Parameters.AddWithValue("$name", employee.Name);
                    insertCommand.Parameters.AddWithValue(
                        "$start",
                        employee.StartDate.ToString("yyyy-MM-dd"));
                    insertCommand.Parameters.AddWithValue(
                        "$term",
                        calculation.TerminationDate.ToString("yyyy-MM-dd"));
                    // ProcessedAt is the local clock at save time, not a value taken from the
                    // calculation.
                    insertCommand.Parameters.AddWithValue(
                        "$processed",
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    // Decimal amounts are passed as double; GetTerminationRecords turns them back
                    // into decimal.
                    insertCommand.Parameters.AddWithValue(
                        "$weekly",
                        Convert.ToDouble(employee.WeeklyPay));
                    insertCommand.Parameters.AddWithValue(
                        "$wage",
                        Convert.ToDouble(calculation.PendingWage));
                    insertCommand.Parameters.AddWithValue(
                        "$aguinaldo",
                        Convert.ToDouble(calculation.AguinaldoProportional));
                    insertCommand.Parameters.AddWithValue(
                        "$vacpay",
                        Convert.ToDouble(calculation.VacationPay));
                    insertCommand.Parameters.AddWithValue(
                        "$vacpremium",
                        Convert.ToDouble(calculation.VacationPremium));
                    insertCommand.Parameters.AddWithValue(
                        "$seniority",
                        Convert.ToDouble(calculation.SeniorityPremium));
                    insertCommand.Parameters.AddWithValue(
                        "$finiquito",
                        Convert.ToDouble(calculation.FiniquitoTotal));
                    insertCommand.Parameters.AddWithValue(
                        "$grand",
                        Convert.ToDouble(calculation.GrandTotal));
                    // A null processedBy is stored as an empty string, which lets
                    // GetTerminationRecords read the column with GetString.
                    insertCommand.Parameters.AddWithValue(
                        "$by",
                        processedBy ?? "");
                    insertCommand.ExecuteNonQuery();
                }

                transaction.Commit();
            }
        }
    }

    /// <summary>
    /// Returns all termination rows, newest termination date first; rows with the same date are
    /// ordered by Id descending, so later inserts come first.
    /// </summary>
    public static List<TerminationRecord> GetTerminationRecords()
    {
        List<TerminationRecord> result = new List<TerminationRecord>();

        using (SqliteConnection connection = new SqliteConnection(ConnectionString))
        {
            connection.Open();

            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText =
                    @"SELECT Id, EmployeeId, EmployeeName, StartDate, TerminationDate, ProcessedAt,
       WeeklyPay, PendingWage, AguinaldoProportional, VacationPay,
       VacationPremium, SeniorityPremium, FiniquitoTotal, GrandTotal,
       Reason, ProcessedBy
FROM EmployeeTerminations
ORDER BY TerminationDate DESC, Id DESC;";

                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // GetString throws on a NULL column, so the text columns are expected to
                        // be filled, as ProcessTermination does for rows it writes.
                        result.Add(new TerminationRecord
                        {
                            Id = reader.GetInt64(0),
                            EmployeeId = reader.GetInt64(1),
                            EmployeeName = reader.GetString(2),
                            StartDate = DateTime.Parse(
                                reader.GetString(3),
                                System.Globalization.CultureInfo.InvariantCulture),
                            TerminationDate = DateTime.Parse(
                                reader.GetString(4),
                                System.Globalization.CultureInfo.InvariantCulture),
                            ProcessedAt = DateTime.Parse(
                                reader.GetString(5),
                                System.Globalization.CultureInfo.InvariantCulture),
                            WeeklyPay = Convert.ToDecimal(reader.GetDouble(6)),
                            PendingWage = Convert.ToDecimal(reader.GetDouble(7)),
                            AguinaldoProportional = Convert.ToDecimal(reader.GetDouble(8)),
                            VacationPay = Convert.ToDecimal(reader.GetDouble(9)),
                            VacationPremium = Convert.ToDecimal(reader.GetDouble(10)),
                            SeniorityPremium = Convert.ToDecimal(reader.GetDouble(11)),
                            FiniquitoTotal = Convert.ToDecimal(reader.GetDouble(12)),
                            GrandTotal = Convert.ToDecimal(reader.GetDouble(13)),
                            Reason = reader.GetString(14),
                            ProcessedBy = reader.GetString(15)
                        });
                    }

                    return result;
                }
            }
        }
    }



    // ── Expenses ───────────────────────────────────────────────

    public static List<ExpenseTemplate> LoadExpenseTemplates(bool activeOnly = true)
    {
        var list = new List<ExpenseTemplate>();
        using var conn = new SqliteConnection(ConnectionString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        // With activeOnly true, only rows with IsActive=1 are returned; both queries sort by name.
        cmd.CommandText = activeOnly
            ? "SELECT Id,Name,Category,Frequency,DefaultAmount,IsActive FROM ExpenseTemplates WHERE IsActive=1 ORDER BY Name;"
            : "SELECT Id,Name,Category,Frequency,DefaultAmount,IsActive FROM ExpenseTemplates ORDER BY Name;";
        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            // IsActive is true only when the stored value is exactly 1.
            list.Add(new ExpenseTemplate
            {
                Id = r.GetInt64(0),
                Name = r.GetString(1),
                Category = r.GetString(2),
                Frequency = r.GetString(3),
                DefaultAmount = Convert.ToDecimal(r.GetDouble(4)),
                IsActive = r.GetInt32(5) == 1
            });
        }
        return list;
    }

    /// <summary>
    /// Inserts or updates each template in one transaction: a positive Id updates that row, and any
    /// other Id inserts a new row and writes the new rowid back into the passed object. For
    /// example, a template with Id 0 whose insert gets rowid 17 leaves with Id 17, so saving it
    /// again updates it. Templates missing from the list are left in the table.
    /// </summary>
    public static void SaveExpenseTemplates(IEnumerable<ExpenseTemplate> items)
    {
        // The sequence is materialized once, so the Id write-back mutates the same objects the
        // loop saved.
        var list = items.ToList();
        using var conn = new SqliteConnection(ConnectionString);
        conn.Open();
        using var tx = conn.BeginTransaction();
        foreach (var t in list)
        {
            using var cmd = conn.CreateCommand();
            cmd.Transaction = tx;
            if (t.Id > 0)
            {
                cmd.CommandText = "UPDATE ExpenseTemplates\nSET Name=$n,Category=$c,Frequency=$f,DefaultAmount=$a,IsActive=$active\nWHERE Id=$id;";
                cmd.Parameters.AddWithValue("$id", t.Id);
            }
            else
            {
                cmd.CommandText = "INSERT INTO ExpenseTemplates(Name,Category,Frequency,DefaultAmount,IsActive)\nVALUES($n,$c,$f,$a,$active);\nSELECT last_insert_rowid();";
            }
            cmd.Parameters.AddWithValue("$n", t.Name ?? "");
            // Null category and frequency fall back to "GENERAL" and "MONTHLY", and a null name
            // becomes empty.
            cmd.Parameters.AddWithValue("$c", t.Category ?? "GENERAL");
            cmd.Parameters.AddWithValue("$f", t.Frequency ?? "MONTHLY");
            cmd.Parameters.AddWithValue("$a", Convert.ToDouble(t.DefaultAmount));
            cmd.Parameters.AddWithValue("$active", t.IsActive ? 1 : 0);
            // ExecuteScalar serves both branches: after an INSERT it returns last_insert_rowid(),
            // and after a bare UPDATE there is no row, so the result is not used.
            var insertedId = cmd.ExecuteScalar();
            if (t.Id <= 0 && insertedId != null) t.Id = Convert.ToInt64(insertedId);
        }
        // Nothing is saved unless every item succeeds, because the commit comes only after the
        // loop.
        tx.Commit();
    }

    /// <summary>
    /// Inserts one expense and returns its new rowid. A null templateId is stored as NULL, and a
    /// null category falls back to "OTHER". CreatedAt takes the local clock.
    /// </summary>
    public static long AddExpense(DateTime date, long? templateId, string description, string category, decimal amount, string createdBy)
    {
        using var conn = new SqliteConnection(ConnectionString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = @"INSERT INTO Expenses(ExpenseDate,TemplateId,Description,Category,Amount,CreatedBy,CreatedAt)
VALUES($date,$tid,$desc,$cat,$amount,$by,$now);
SELECT last_insert_rowid();";
        cmd.Parameters.AddWithValue("$date", date.ToString("yyyy-MM-dd"));
        cmd.Parameters.AddWithValue("$tid", templateId.HasValue ? templateId.Value : (object)DBNull.Value);
        cmd.Parameters.AddWithValue("$desc", description ?? "");
        cmd.Parameters.AddWithValue("$cat", category ?? "OTHER");
        cmd.Parameters.AddWithValue("$amount", Convert.ToDouble(amount));
        cmd.Parameters.AddWithValue("$by", createdBy ?? "");
        cmd.Parameters.AddWithValue("$now", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        return Convert.ToInt64(cmd.ExecuteScalar());
    }

    /// <summary>
    /// Returns expenses in the half-open range from &lt;= date &lt; toExclusive, comparing date
    /// text only, newest first. To get a single day, pass that day and the next day.
    /// </summary>
    public static List<ExpenseRecord> GetExpenses(DateTime from, DateTime toExclusive)
    {
        var list = new List<ExpenseRecord>();
        using var conn = new SqliteConnection(ConnectionString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = @"SELECT Id,ExpenseDate,TemplateId,Description,Category,Amount,CreatedBy,CreatedAt
FROM Expenses
WHERE ExpenseDate >= $from AND ExpenseDate < $to
ORDER BY ExpenseDate DESC, Id DESC;";
        cmd.Parameters.AddWithValue("$from", from.ToString("yyyy-MM-dd"));
        cmd.Parameters.AddWithValue("$to", toExclusive.ToString("yyyy-MM-dd"));
        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            list.Add(new ExpenseRecord
            {
                Id = r.GetInt64(0),
                ExpenseDate = DateTime.Parse(r.GetString(1), System.Globalization.CultureInfo.InvariantCulture),
                TemplateId = r.IsDBNull(2) ? null : r.GetInt64(2),
                Description = r.GetString(3),
                Category = r.GetString(4),
                Amount = Convert.ToDecimal(r.GetDouble(5)),
                CreatedBy = r.GetString(6),
                CreatedAt = DateTime.Parse(r.GetString(7), System.Globalization.CultureInfo.InvariantCulture)
            });
        }
        return list;
    }

    /// <summary>
    /// Deleting an Id that does not exist affects no rows and raises no error.
    /// </summary>
    public static void DeleteExpense(long id)
    {
        using var conn = new SqliteConnection(ConnectionString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "DELETE FROM Expenses WHERE Id=$id;";
        cmd.Parameters.AddWithValue("$id", id);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Totals non-deleted payments per calendar day by grouping on the first ten characters of
    /// CreatedAt, the date part. Each row holds the sum of BaseAmount, the sum of TipAmount and the
    /// payment count. A NULL IsDeleted counts as not deleted.
    /// </summary>
    public static List<SalesSummaryRow> GetSalesSummary(DateTime from, DateTime to)
    {
        var list = new List<SalesSummaryRow>();
        using var conn = new SqliteConnection(ConnectionString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = @"SELECT substr(CreatedAt,1,10) AS Period,
       SUM(BaseAmount) AS Sales,
       SUM(TipAmount) AS Tips,
       COUNT(*) AS Transactions
FROM Payments
WHERE IFNULL(IsDeleted,0)=0 AND CreatedAt >= $from AND CreatedAt < $to
GROUP BY substr(CreatedAt,1,10)
ORDER BY Period DESC;";
        // The bounds keep their time of day, and `to` is exclusive; midnight of the day after the
        // last wanted day covers that whole day.
        cmd.Parameters.AddWithValue("$from", from.ToString("yyyy-MM-dd HH:mm:ss"));
        cmd.Parameters.AddWithValue("$to", to.ToString("yyyy-MM-dd HH:mm:ss"));
        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            // SUM gives NULL when every value in a group is NULL, and that is mapped to 0.
            list.Add(new SalesSummaryRow
            {
                Period = r.GetString(0),
                Sales = r.IsDBNull(1) ? 0m : Convert.ToDecimal(r.GetDouble(1)),
                Tips = r.IsDBNull(2) ? 0m : Convert.ToDecimal(r.GetDouble(2)),
                Transactions = r.GetInt32(3)
            });
        }
        return list;
    }

    // ── POS users & PIN login ──────────────────────────────────

    public static List<PosUser> LoadPosUsers(bool activeOnly = false)
    {
        var list = new List<PosUser>();
        using var conn = new SqliteConnection(ConnectionString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        // Unlike LoadExpenseTemplates, activeOnly defaults to false here, so inactive users are
        // included unless asked otherwise.
        cmd.CommandText = "SELECT Id, Name, Pin, IsActive, EmployeeId FROM PosUsers"
            + (activeOnly ? " WHERE IsActive=1" : "") + " ORDER BY Name;";
        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            // A NULL Pin becomes an empty string, and any nonzero IsActive counts as active.
            list.Add(new PosUser
            {
                Id = r.GetInt64(0),
                Name = r.GetString(1),
                Pin = r.IsDBNull(2) ? string.Empty : r.GetString(2),
                IsActive = r.GetInt32(3) != 0,
                EmployeeId = r.IsDBNull(4) ? null : r.GetInt64(4)
            });
        }
        return list;
    }

    /// <summary>
    /// Validates and stores a POS user, returning its Id. The name and PIN are trimmed, the name
    /// must not be blank, and the PIN must be exactly four digits. The PIN and the name must each
    /// be unused by any other row. Then the user is inserted when Id is 0 and updated otherwise.
    /// The trimmed values are what get stored; the passed object is not changed, so the caller must
    /// take the new Id from the return value.
    /// </summary>
    public static long SavePosUser(PosUser user)
    {
        using var conn = new SqliteConnection(ConnectionString);
        conn.Open();
        var name = (user.Name ?? string.Empty).Trim();
        var pin = (user.Pin ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException("사용자 이름을 입력하세요.");
        }
        // For example, " 0427 " passes as "0427", while "12345" or "12a4" throw.
        if (pin.Length != 4 || !pin.All(char.IsDigit))
        {
            throw new InvalidOperationException("PIN은 숫자 4자리여야 합니다.");
        }

        using (var dupCmd = conn.CreateCommand())
        {
            // Excluding the user's own Id lets an update keep its current PIN; for a new user with
            // Id 0 the check covers every row.
            dupCmd.CommandText = "SELECT COUNT(*) FROM PosUsers WHERE Pin=$p AND Id<>$id;";
            dupCmd.Parameters.AddWithValue("$p", pin);
            dupCmd.Parameters.AddWithValue("$id", user.Id);
            if (Convert.ToInt32(dupCmd.ExecuteScalar()) > 0)
            {
                throw new InvalidOperationException("이미 사용 중인 PIN입니다.");
            }
        }

        using (var nameCmd = conn.CreateCommand())
        {
            // lower() on both sides makes "Cashier" and "CASHIER" count as the same name.
            nameCmd.CommandText = "SELECT COUNT(*) FROM PosUsers WHERE lower(Name)=lower($n) AND Id<>$id;";
            nameCmd.Parameters.AddWithValue("$n", name);
            nameCmd.Parameters.AddWithValue("$id", user.Id);
            if (Convert.ToInt32(nameCmd.ExecuteScalar()) > 0)
            {
                throw new InvalidOperationException("같은 이름의 POS 사용자가 이미 있습니다.");
            }
        }

        using var cmd = conn.CreateCommand();
        if (user.Id == 0)
        {
            cmd.CommandText = @"INSERT INTO PosUsers(Name,Pin,IsActive,EmployeeId) VALUES($n,$p,$a,$eid); SELECT last_insert_rowid();";
        }
        else
        {
            // SELECT $id makes ExecuteScalar return the updated user's Id, matching what the
            // INSERT branch returns.
            cmd.CommandText = @"UPDATE PosUsers SET Name=$n, Pin=$p, IsActive=$a, EmployeeId=$eid WHERE Id=$id; SELECT $id;";
            cmd.Parameters.AddWithValue("$id", user.Id);
        }
        cmd.Parameters.AddWithValue("$n", name);
        cmd.Parameters.AddWithValue("$p", pin);
        cmd.Parameters.AddWithValue("$a", user.IsActive ? 1 : 0);
        cmd.Parameters.AddWithValue("$eid", user.EmployeeId.HasValue ? user.EmployeeId.Value : (object)DBNull.Value);
        return Convert.ToInt64(cmd.ExecuteScalar());
    }

    /// <summary>
    /// Draws random PINs until PosPinExists reports the candidate free for this connection, then
    /// returns it without saving it.
    /// </summary>
    public static string GenerateAvailablePosPin()
    {
        using var conn = new SqliteConnection(ConnectionString);
        conn.Open();
        string pin;
        do
        {
            // The exclusive upper bound gives 1000 to 9999, always four digits with no leading
            // zero, so the PIN passes SavePosUser's format check.
            pin = RandomNumberGenerator.GetInt32(1000, 10000).ToString();
        } while (PosPinExists(conn, pin));
        return pin;
    }

    /// <summary>
    /// Returns the active user whose PIN equals the trimmed input, or null for blank input or no
    /// match. SavePosUser keeps PINs unique, so LIMIT 1 normally drops nothing.
    /// </summary>
    public static PosUser? AuthenticatePosUser(string pin)
    {
        if (string.IsNullOrWhiteSpace(pin))
        {
            return null;
        }
        using var conn = new SqliteConnection(ConnectionString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT Id,Name,Pin,IsActive,EmployeeId FROM PosUsers WHERE Pin=$p AND IsActive=1 LIMIT 1;";
        cmd.Parameters.AddWithValue("$p", pin.Trim());
        using var r = cmd.ExecuteReader();
        if (!r.Read())
        {
            return null;
        }
        // IsActive can be set to true because the query matched only active rows, and Pin cannot
        // be NULL because it equalled the parameter.
        return new PosUser
        {
            Id = r.GetInt64(0),
            Name = r.GetString(1),
            Pin = r.GetString(2),
            IsActive = true,
            EmployeeId = r.IsDBNull(4) ? null : r.GetInt64(4)
        };
    }
}
