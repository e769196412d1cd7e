/*
 * Stores the restaurant's menu, receipt settings, printer mappings, employees, attendance and
 * vacation dates in SQLite through ConnectionString, and each method opens its own connection.
 * Menu and printer saves replace the whole table inside one transaction. Employee saves update
 * rows that have an Id, insert rows that don't, and delete active rows that were left out.
 * Attendance is upserted on employee and day. Dates are stored as yyyy-MM-dd text, booleans as 1/0
 * and money as doubles. SyncEmployeePosUsers runs after the employee commit, and
 * SyncVacationCompatibilityTables runs inside the vacation transaction for each date.
 */
using Microsoft.Data.Sqlite;
using RestaurantPOS.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RestaurantPOS.Services;

public static partial class DatabaseService
{
    // ---------- Menu ----------
    public static void SaveMenu(IEnumerable<MenuCategoryConfig> categories, IEnumerable<MenuItemConfig> items)
    {
        // Both sequences are materialized because they are read twice, once to validate and once
        // to insert, and a lazy source would otherwise run again.
        var categoryList = categories.ToList();
        var itemList = items.ToList();

        // Safety guard: never wipe the existing menu because some item has an empty name,
        // an empty category or references a category that isn't being saved.
        var validCategoryNames = categoryList
            .Where(x => !string.IsNullOrWhiteSpace(x.Name))
            .Select(x => x.Name.Trim())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // An item is orphaned if its name is blank, its category is blank, or its trimmed category
        // matches no non-blank category name, ignoring case. For example, category "Drinks"
        // accepts an item whose category is " drinks ". The item row still stores its own trimmed
        // spelling, so the case can differ from the category row.
        var orphanItems = itemList
            .Where(x => string.IsNullOrWhiteSpace(x.Name)
                     || string.IsNullOrWhiteSpace(x.CategoryName)
                     || !validCategoryNames.Contains(x.CategoryName.Trim()))
            .ToList();

        // The check throws before any connection is opened, so a rejected save leaves both tables
        // untouched.
        if (orphanItems.Count > 0)
        {
            throw new InvalidOperationException(
                $"Menu save cancelled to protect data: {orphanItems.Count} item(s) have an empty or unknown category.");
        }

        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        // Both deletes and all inserts share this transaction. If any insert throws, the
        // transaction is disposed without Commit and rolled back, which brings the old menu back.
        using var transaction = connection.BeginTransaction();

        // The table names are fixed literals, so these are the only values interpolated into the
        // SQL. Items are cleared before categories.
        foreach (var table in new[] { "MenuItems", "MenuCategories" })
        {
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = $"DELETE FROM {table};";
            command.ExecuteNonQuery();
        }

        foreach (var category in categoryList)
        {
            // Blank category names are skipped, just as validCategoryNames ignored them. Any item
            // pointing at one has already failed the guard above.
            if (string.IsNullOrWhiteSpace(category.Name))
            {
                continue;
            }

            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = "INSERT INTO MenuCategories(Name, SortOrder, IvaApplicable, PrinterTarget) VALUES($n,$s,$i,$p);";
            command.Parameters.AddWithValue("$n", category.Name.Trim());
            command.Parameters.AddWithValue("$s", category.SortOrder);
            command.Parameters.AddWithValue("$i", category.IvaApplicable ? 1 : 0);
            // A null printer target is replaced by the literal default string, so the column is
            // never written as null.
            command.Parameters.AddWithValue("$p", category.PrinterTarget ?? "NO IMPRIMIR");
            command.ExecuteNonQuery();
        }

        foreach (var item in itemList)
        {
            if (string.IsNullOrWhiteSpace(item.Name) || string.IsNullOrWhiteSpace(item.CategoryName))
            {
                continue;
            }

            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = "INSERT INTO MenuItems(Name, CategoryName, Price, PrinterTarget, IvaApplicable, IsVisible) VALUES($n,$c,$p,$t,$i,$v);";
            command.Parameters.AddWithValue("$n", item.Name.Trim());
            command.Parameters.AddWithValue("$c", item.CategoryName.Trim());
            // Price is stored as a double, so reading it back as a decimal can give a slightly
            // different value than the one saved.
            command.Parameters.AddWithValue("$p", Convert.ToDouble(item.Price));
            command.Parameters.AddWithValue("$t", item.PrinterTarget ?? "NO IMPRIMIR");
            command.Parameters.AddWithValue("$i", item.IvaApplicable ? 1 : 0);
            command.Parameters.AddWithValue("$v", item.IsVisible ? 1 : 0);
            command.ExecuteNonQuery();
        }

        transaction.Commit();
    }

    // ---------- Receipt Settings ----------
    public static ReceiptSettings LoadReceiptSettings()
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        // Only the row with Id 1 is read. Any other rows in the table are ignored.
        command.CommandText = "SELECT BusinessName, Address, Phone, TaxId, FooterText, FacturaInfo FROM ReceiptSettings WHERE Id=1;";

        using var reader = command.ExecuteReader();
        // With no settings row, the defaults of a new ReceiptSettings are returned.
        if (!reader.Read())
        {
            return new ReceiptSettings();
        }

        // Columns 0 to 4 are read with GetString and no null check. Only FacturaInfo turns NULL
        // into an empty string.
        return new ReceiptSettings
        {
            BusinessName = reader.GetString(0),
            Address = reader.GetString(1),
            Phone = reader.GetString(2),
            TaxId = reader.GetString(3),
            FooterText = reader.GetString(4),
            FacturaInfo = reader.IsDBNull(5) ? "" : reader.GetString(5)
        };
    }

    public static void SaveReceiptSettings(ReceiptSettings settings)
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        // This only updates and never inserts. If row 1 is missing, zero rows change and no error
        // is raised.
        command.CommandText = @"UPDATE ReceiptSettings SET
    BusinessName=$b, Address=$a, Phone=$p, TaxId=$t, FooterText=$f, FacturaInfo=$fi
WHERE Id=1;";
        // Null properties become empty strings, so this method never writes NULL into these
        // columns.
        command.Parameters.AddWithValue("$b", settings.BusinessName ?? "");
        command.Parameters.AddWithValue("$a", settings.Address ?? "");
        command.Parameters.AddWithValue("$p", settings.Phone ?? "");
        command.Parameters.AddWithValue("$t", settings.TaxId ?? "");
        command.Parameters.AddWithValue("$f", settings.FooterText ?? "");
        command.Parameters.AddWithValue("$fi", settings.FacturaInfo ?? "");
        command.ExecuteNonQuery();
    }

    // ---------- Printer Configs ----------
    public static List<PrinterConfig> LoadPrinterConfigs()
    {
        var list = new List<PrinterConfig>();
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        // Saving re-inserts every row, so ordering by Id gives the order in which the entries were
        // last saved.
        command.CommandText = "SELECT Id, LocationName, WindowsPrinterName FROM PrinterConfigs ORDER BY Id;";
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            list.Add(new PrinterConfig
            {
                Id = reader.GetInt64(0),
                LocationName = reader.GetString(1),
                WindowsPrinterName = reader.GetString(2)
            });
        }

        return list;
    }

    /// <summary>
    /// The table is fully replaced. Incoming Ids are never written, so the database assigns new
    /// ones on each save.
    /// </summary>
    public static void SavePrinterConfigs(IEnumerable<PrinterConfig> items)
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var transaction = connection.BeginTransaction();
        using (var clear = connection.CreateCommand())
        {
            clear.Transaction = transaction;
            clear.CommandText = "DELETE FROM PrinterConfigs;";
            clear.ExecuteNonQuery();
        }

        foreach (var item in items)
        {
            // Entries with a blank location are dropped. Other locations are trimmed before
            // storing, so lookups must pass trimmed names.
            if (string.IsNullOrWhiteSpace(item.LocationName))
            {
                continue;
            }

            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = "INSERT INTO PrinterConfigs(LocationName, WindowsPrinterName) VALUES($l,$p);";
            command.Parameters.AddWithValue("$l", item.LocationName.Trim());
            command.Parameters.AddWithValue("$p", item.WindowsPrinterName ?? "");
            command.ExecuteNonQuery();
        }

        transaction.Commit();
    }

    // Maps a logical name -> actual Windows printer name
    public static string GetPrinterWindowsName(string logicalName)
    {
        // Looks up a mapping by exact LocationName. If several rows match, LIMIT 1 returns one of
        // them.
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT WindowsPrinterName FROM PrinterConfigs WHERE LocationName=$n LIMIT 1;";
        command.Parameters.AddWithValue("$n", logicalName);
        var result = command.ExecuteScalar();
        // An empty string is returned both when no row exists (null scalar) and when the column is
        // NULL, because DBNull converts to an empty string.
        return result?.ToString() ?? "";
    }

    // ---------- Employees ----------
    public static List<EmployeeConfig> LoadEmployees()
    {
        return LoadEmployeesInternal(active: true);
    }

    public static List<EmployeeConfig> LoadFormerEmployees()
    {
        return LoadEmployeesInternal(active: false);
    }

    /// <summary>
    /// Shared loader for both lists. It filters on the stored IsActive flag, orders by Name, and
    /// fills defaults for nullable columns.
    /// </summary>
    private static List<EmployeeConfig> LoadEmployeesInternal(bool active)
    {
        var list = new List<EmployeeConfig>();
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = @"
SELECT Id, Name, DayOff, WorkHours, WeeklyPay,
       StartDate, WorkDays, WorkStartTime, WorkEndTime, WeeklyPayDay,
       IsActive, TerminationDate
FROM Employees
WHERE IsActive=$active
ORDER BY Name;".TrimStart('\r', '\n');
        // The 1/0 values match how SaveEmployees writes IsActive. A row whose IsActive is NULL
        // matches neither list.
        command.Parameters.AddWithValue("$active", active ? 1 : 0);
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            // A NULL or blank start date stays as today.
            var startDateText = reader.IsDBNull(5) ? "" : reader.GetString(5);
            var startDate = DateTime.Today;
            if (!string.IsNullOrWhiteSpace(startDateText))
            {
                // If parsing fails, TryParse sets startDate to default(DateTime). The StartDate
                // assignment below turns that back into today.
                DateTime.TryParse(startDateText, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out startDate);
            }

            DateTime? terminationDate = null;
            // The termination date stays null when the column is NULL or its text doesn't parse.
            if (!reader.IsDBNull(11) &&
                DateTime.TryParse(reader.GetString(11), System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out var parsedTerminationDate))
            {
                terminationDate = parsedTerminationDate;
            }

            // Name, DayOff and WorkHours are read without null checks. The schedule columns fall
            // back to fixed defaults when NULL.
            list.Add(new EmployeeConfig
            {
                Id = reader.GetInt64(0),
                Name = reader.GetString(1),
                DayOff = reader.GetString(2),
                WorkHours = reader.GetString(3),
                WeeklyPay = Convert.ToDecimal(reader.GetDouble(4)),
                StartDate = startDate == default ? DateTime.Today : startDate,
                WorkDays = reader.IsDBNull(6) ? "MON,TUE,WED,THU,FRI,SAT" : reader.GetString(6),
                WorkStartTime = reader.IsDBNull(7) ? "09:00" : reader.GetString(7),
                WorkEndTime = reader.IsDBNull(8) ? "18:00" : reader.GetString(8),
                WeeklyPayDay = reader.IsDBNull(9) ? 6 : reader.GetInt32(9),
                IsActive = !reader.IsDBNull(10) && reader.GetInt32(10) == 1,
                TerminationDate = terminationDate
            });
        }

        return list;
    }

    public static void SaveEmployees(IEnumerable<EmployeeConfig> items)
    {
        // Nameless entries are dropped before anything is written. Because they are also missing
        // from keepIds below, an active stored employee sent with a blank name is deleted.
        var list = items.Where(x => !string.IsNullOrWhiteSpace(x.Name)).ToList();

        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var transaction = connection.BeginTransaction();

        foreach (var item in list)
        {
            using var command = connection.CreateCommand();
            command.Transaction = transaction;

            // An Id above zero selects UPDATE. An Id that matches no row changes nothing, but that
            // Id still counts as kept.
            if (item.Id > 0)
            {
                command.CommandText = @"UPDATE Employees SET
    Name=$n, DayOff=$d, WorkHours=$h, WeeklyPay=$w,
    StartDate=$sd, WorkDays=$wd, WorkStartTime=$st,
    WorkEndTime=$et, WeeklyPayDay=$pd,
    IsActive=$active, TerminationDate=$terminationDate
WHERE Id=$id;";
                command.Parameters.AddWithValue("$id", item.Id);
            }
            else
            {
                // The INSERT and last_insert_rowid run in one command, so ExecuteScalar returns
                // the new row's Id.
                command.CommandText = @"INSERT INTO Employees(
    Name, DayOff, WorkHours, WeeklyPay, StartDate,
    WorkDays, WorkStartTime, WorkEndTime, WeeklyPayDay,
    IsActive, TerminationDate
)
VALUES($n,$d,$h,$w,$sd,$wd,$st,$et,$pd,$active,$terminationDate);
SELECT last_insert_rowid();";
            }

            command.Parameters.AddWithValue("$n", item.Name.Trim());
            command.Parameters.AddWithValue("$d", item.DayOff ?? "");
            command.Parameters.AddWithValue("$h", item.WorkHours ?? "");
            command.Parameters.AddWithValue("$w", Convert.ToDouble(item.WeeklyPay));
            // StartDate is stored as date-only text, so its time of day is lost.
            command.Parameters.AddWithValue("$sd", item.StartDate.ToString("yyyy-MM-dd"));
            command.Parameters.AddWithValue("$wd", item.WorkDays ?? "");
            command.Parameters.AddWithValue("$st", item.WorkStartTime ?? "");
            command.Parameters.AddWithValue("$et", item.WorkEndTime ?? "");
            command.Parameters.AddWithValue("$pd", item.WeeklyPayDay);
            command.Parameters.AddWithValue("$active", item.IsActive ? 1 : 0);
            command.Parameters.AddWithValue("$terminationDate",
                item.TerminationDate.HasValue
                    ? item.TerminationDate.Value.ToString("yyyy-MM-dd")
                    : (object)DBNull.Value);

            // An UPDATE yields no result, so only inserts write an Id back. The caller's objects
            // are changed in place and the new Ids join keepIds.
            var result = command.ExecuteScalar();
            if (item.Id <= 0 && result != null)
            {
                item.Id = Convert.ToInt64(result);
            }
        }

        // keepIds holds every Id that now exists after the loop, including the ones just inserted.
        var keepIds = list.Where(x => x.Id > 0).Select(x => x.Id).ToHashSet();
        var activeIds = new List<long>();

        // This select runs after the updates, so an employee deactivated in this same save already
        // has IsActive 0 and isn't deleted. Former employees missing from the list also survive.
        using (var selectCommand = connection.CreateCommand())
        {
            selectCommand.Transaction = transaction;
            selectCommand.CommandText = "SELECT Id FROM Employees WHERE IsActive=1;";
            using var reader = selectCommand.ExecuteReader();
            while (reader.Read())
            {
                activeIds.Add(reader.GetInt64(0));
            }
        }

        // Any active row whose Id is not in keepIds is deleted. For example, stored active Ids
        // {1,2,3} with a saved list holding 1 and 3 delete row 2.
        foreach (var id in activeIds.Where(id => !keepIds.Contains(id)))
        {
            using var deleteCommand = connection.CreateCommand();
            deleteCommand.Transaction = transaction;
            deleteCommand.CommandText = "DELETE FROM Employees WHERE Id=$id;";
            deleteCommand.Parameters.AddWithValue("$id", id);
            deleteCommand.ExecuteNonQuery();
        }

        transaction.Commit();

        // The sync runs after Commit on its own. If it throws, the employee changes are already
        // saved.
        SyncEmployeePosUsers(list);
    }

    public static List<EmployeeAttendanceRecord> GetAttendanceForDate(DateTime date)
    {
        var list = new List<EmployeeAttendanceRecord>();

        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        // Rows match when the stored WorkDate text equals the yyyy-MM-dd form of date, so the time
        // of day of the argument is ignored.
        command.CommandText = @"SELECT Id, EmployeeId, WorkDate, Status, EarlyLeaveTime
FROM EmployeeAttendance
WHERE WorkDate=$date;";
        command.Parameters.AddWithValue("$date", date.ToString("yyyy-MM-dd"));

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            list.Add(new EmployeeAttendanceRecord
            {
                Id = reader.GetInt64(0),
                EmployeeId = reader.GetInt64(1),
                WorkDate = DateTime.Parse(reader.GetString(2), System.Globalization.CultureInfo.InvariantCulture),
                Status = reader.GetString(3),
                EarlyLeaveTime = reader.IsDBNull(4) ? "" : reader.GetString(4)
            });
        }

        return list;
    }

    public static List<EmployeeAttendanceRecord> GetAttendance(long employeeId, DateTime from, DateTime toInclusive)
    {
        var list = new List<EmployeeAttendanceRecord>();

        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        // The range uses text comparison, which works because yyyy-MM-dd text sorts in date order.
        // Both ends are inclusive.
        command.CommandText = @"SELECT Id, EmployeeId, WorkDate, Status, EarlyLeaveTime
FROM EmployeeAttendance
WHERE EmployeeId=$eid AND WorkDate >= $from AND WorkDate <= $to
ORDER BY WorkDate;";
        command.Parameters.AddWithValue("$eid", employeeId);
        command.Parameters.AddWithValue("$from", from.ToString("yyyy-MM-dd"));
        command.Parameters.AddWithValue("$to", toInclusive.ToString("yyyy-MM-dd"));

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            list.Add(new EmployeeAttendanceRecord
            {
                Id = reader.GetInt64(0),
                EmployeeId = reader.GetInt64(1),
                WorkDate = DateTime.Parse(reader.GetString(2), System.Globalization.CultureInfo.InvariantCulture),
                Status = reader.GetString(3),
                EarlyLeaveTime = reader.IsDBNull(4) ? "" : reader.GetString(4)
            });
        }

        return list;
    }

    public static void SaveAttendance(DateTime date, IEnumerable<AttendanceEntryRow> rows)
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var transaction = connection.BeginTransaction();

        foreach (var row in rows)
        {
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            // The ON CONFLICT target needs a unique index or constraint on EmployeeId and
            // WorkDate, as SQLite requires. Saving the same day again overwrites the status
            // instead of adding a row.
            command.CommandText = @"INSERT INTO EmployeeAttendance(EmployeeId, WorkDate, Status, EarlyLeaveTime, SavedAt)
VALUES($eid,$date,$status,$early,$saved)
ON CONFLICT(EmployeeId, WorkDate) DO UPDATE SET
    Status=excluded.Status,
    EarlyLeaveTime=excluded.EarlyLeaveTime,
    SavedAt=excluded.SavedAt;";
            command.Parameters.AddWithValue("$eid", row.EmployeeId);
            command.Parameters.AddWithValue("$date", date.ToString("yyyy-MM-dd"));
            command.Parameters.AddWithValue("$status", row.Status);
            // The time is kept only when EarlyLeave is set. Otherwise an empty string is written,
            // which clears a time saved earlier for that day.
            command.Parameters.AddWithValue("$early", row.EarlyLeave ? row.EarlyLeaveTime ?? "" : "");
            // SavedAt uses local time and is refreshed on every upsert.
            command.Parameters.AddWithValue("$saved", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            command.ExecuteNonQuery();
        }

        transaction.Commit();
    }

    public static bool VacationDateExists(long employeeId, DateTime vacationDate)
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = @"SELECT COUNT(*)
FROM EmployeeVacationDates
WHERE EmployeeId=$eid AND VacationDate=$date;";
        command.Parameters.AddWithValue("$eid", employeeId);
        // Only the date part is compared, in the same text form AddVacationDates writes.
        command.Parameters.AddWithValue("$date", vacationDate.Date.ToString("yyyy-MM-dd"));

        return Convert.ToInt32(command.ExecuteScalar()) > 0;
    }

    public static void AddVacationDates(long employeeId, IEnumerable<DateTime> vacationDates)
    {
        // Inputs are cut to their date part, then de-duplicated and sorted. For example, two
        // values on the same day with different times become one date.
        var dates = vacationDates
            .Select(x => x.Date)
            .Distinct()
            .OrderBy(x => x)
            .ToList();

        // Throws when there are no dates to save, before a connection is opened.
        if (dates.Count == 0)
        {
            throw new InvalidOperationException("저장할 휴가 날짜가 없습니다.");
        }

        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var transaction = connection.BeginTransaction();

        var existingDates = new List<DateTime>();

        // Every date is checked before anything is inserted, so the request succeeds or fails as a
        // whole.
        foreach (var date in dates)
        {
            using var checkCommand = connection.CreateCommand();
            checkCommand.Transaction = transaction;
            checkCommand.CommandText = @"SELECT COUNT(*)
FROM EmployeeVacationDates
WHERE EmployeeId=$eid AND VacationDate=$date;";
            checkCommand.Parameters.AddWithValue("$eid", employeeId);
            checkCommand.Parameters.AddWithValue("$date", date.ToString("yyyy-MM-dd"));

            if (Convert.ToInt32(checkCommand.ExecuteScalar()) > 0)
            {
                existingDates.Add(date);
            }
        }

        if (existingDates.Count > 0)
        {
            // Throwing here disposes the transaction without Commit. The error message lists every
            // clashing date, not just the first one.
            throw new InvalidOperationException(
                "이미 등록된 휴가 날짜가 포함되어 있습니다:\n" +
                string.Join("\n", existingDates.Select(x => x.ToString("yyyy-MM-dd"))));
        }

        foreach (var date in dates)
        {
            using var insertCommand = connection.CreateCommand();
            insertCommand.Transaction = transaction;
            insertCommand.CommandText = @"INSERT INTO EmployeeVacationDates(EmployeeId, VacationDate, CreatedAt)
VALUES($eid,$date,$now);";
            insertCommand.Parameters.AddWithValue("$eid", employeeId);
            insertCommand.Parameters.AddWithValue("$date", date.ToString("yyyy-MM-dd"));
            insertCommand.Parameters.AddWithValue("$now", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            insertCommand.ExecuteNonQuery();

            // The compatibility sync shares this connection and transaction, so its writes commit
            // or roll back together with the vacation row.
            SyncVacationCompatibilityTables(connection, transaction, employeeId, date);
        }

        transaction.Commit();
    }
}
