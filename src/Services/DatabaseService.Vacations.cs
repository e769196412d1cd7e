/*
 * Stores employee vacation days in SQLite and keeps related tables in step. EmployeeVacationDates
 * is the main list. A date on or before today also becomes a 'VACATION' row in EmployeeAttendance,
 * and the single-date paths put a later date into EmployeeVacationPlans instead. Single-date add,
 * update and delete each run in their own transaction and send the side-table work through
 * SyncVacationCompatibilityTables and RemoveVacationCompatibilityTables. The batch savers all end
 * in SaveVacationBatch, and CommitVacationDates writes all three tables itself. Dates are stored
 * as yyyy-MM-dd text, so the SQL <= and > comparisons against today's string sort chronologically.
 * The file also seeds demo expenses and upserts payroll snapshots.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.Sqlite;
using RestaurantPOS.Models;

namespace RestaurantPOS.Services;

public static partial class DatabaseService
{
    /// <summary>
    /// Adds one vacation day: checks for a duplicate, inserts the main row, then updates the side
    /// tables, all inside one transaction. If any step throws, the using-declared transaction is
    /// disposed without Commit and nothing is kept.
    /// </summary>
    public static void AddVacationDate(long employeeId, DateTime vacationDate)
    {
        // Drops the time of day, so a value at 14:30 and one at 09:00 on the same day both map to
        // the same yyyy-MM-dd key.
        DateTime normalized = vacationDate.Date;
        using SqliteConnection connection = new(ConnectionString);
        connection.Open();
        using SqliteTransaction transaction = connection.BeginTransaction();
        using (SqliteCommand duplicateCommand = connection.CreateCommand())
        {
            duplicateCommand.Transaction = transaction;
            // The duplicate check runs inside the same transaction as the insert, so both see the
            // same state of the table.
            duplicateCommand.CommandText = @"SELECT COUNT(*)
FROM EmployeeVacationDates
WHERE EmployeeId=$eid AND VacationDate=$date;";
            duplicateCommand.Parameters.AddWithValue("$eid", employeeId);
            // The duplicate check and the insert must format the date the same way, or the check
            // would miss rows written by the insert.
            duplicateCommand.Parameters.AddWithValue("$date", normalized.ToString("yyyy-MM-dd"));
            int duplicateCount = Convert.ToInt32(duplicateCommand.ExecuteScalar());
            if (duplicateCount > 0)
                throw new InvalidOperationException("이미 등록된 휴가 날짜입니다.");
        }

        using (SqliteCommand insertCommand = connection.CreateCommand())
        {
            insertCommand.Transaction = transaction;
            insertCommand.CommandText = @"INSERT INTO EmployeeVacationDates(EmployeeId, VacationDate, CreatedAt)
VALUES($eid,$date,$now);";
            insertCommand.Parameters.AddWithValue("$eid", employeeId);
            insertCommand.Parameters.AddWithValue("$date", normalized.ToString("yyyy-MM-dd"));
            insertCommand.Parameters.AddWithValue("$now", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            insertCommand.ExecuteNonQuery();
        }

        // This runs before Commit and on the same transaction, so the main row and its attendance
        // or plan row are committed or discarded together.
        SyncVacationCompatibilityTables(connection, transaction, employeeId, normalized);
        transaction.Commit();
    }

    /// <summary>
    /// Moves an existing vacation day to another day. It fails if the new day is already taken or
    /// the old day is absent. Otherwise it clears the old day's side-table rows and adds the new
    /// day's.
    /// </summary>
    public static void UpdateVacationDate(long employeeId, DateTime oldDate, DateTime newDate)
    {
        DateTime normalizedOld = oldDate.Date;
        DateTime normalizedNew = newDate.Date;
        // Returns early when both values fall on the same day. Without it, the duplicate check
        // below would find the row being moved and throw.
        if (normalizedOld == normalizedNew)
            return;

        using SqliteConnection connection = new(ConnectionString);
        connection.Open();

        using (SqliteTransaction transaction = connection.BeginTransaction())
        {
            using (SqliteCommand duplicateCommand = connection.CreateCommand())
            {
                duplicateCommand.Transaction = transaction;
                // Only the new date is checked here. A missing old date is caught by the UPDATE's
                // affected-row count further down.
                duplicateCommand.CommandText = @"SELECT COUNT(*)
FROM EmployeeVacationDates
WHERE EmployeeId=$eid AND VacationDate=$date;";
                duplicateCommand.Parameters.AddWithValue("$eid", employeeId);
                duplicateCommand.Parameters.AddWithValue("$date", normalizedNew.ToString("yyyy-MM-dd"));
                int duplicateCount = Convert.ToInt32(duplicateCommand.ExecuteScalar());
                if (duplicateCount > 0)
                    throw new InvalidOperationException("변경하려는 날짜에 이미 휴가가 등록되어 있습니다.");
            }

            using (SqliteCommand updateCommand = connection.CreateCommand())
            {
                updateCommand.Transaction = transaction;
                // CreatedAt is reset to now, so a moved row looks newly created.
                updateCommand.CommandText = @"UPDATE EmployeeVacationDates
SET VacationDate=$newDate,
    CreatedAt=$now
WHERE EmployeeId=$eid AND VacationDate=$oldDate;";
                updateCommand.Parameters.AddWithValue("$newDate", normalizedNew.ToString("yyyy-MM-dd"));
                updateCommand.Parameters.AddWithValue("$now", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                updateCommand.Parameters.AddWithValue("$eid", employeeId);
                updateCommand.Parameters.AddWithValue("$oldDate", normalizedOld.ToString("yyyy-MM-dd"));
                int affected = updateCommand.ExecuteNonQuery();
                // Zero affected rows means no row had the old date. The exception abandons the
                // transaction, and the duplicate check before it wrote nothing.
                if (affected == 0)
                    throw new InvalidOperationException("수정할 휴가 날짜를 찾을 수 없습니다.");
            }

            // The early return guarantees the old and new dates differ, so these two calls touch
            // different rows. The old day loses its attendance or plan entry, and the new day gets
            // one chosen by its side of today.
            RemoveVacationCompatibilityTables(connection, transaction, employeeId, normalizedOld);
            SyncVacationCompatibilityTables(connection, transaction, employeeId, normalizedNew);
            transaction.Commit();
        }
    }

    /// <summary>
    /// Removes one vacation day and its side-table rows. A date that was never stored is not an
    /// error: zero rows are deleted and the transaction still commits.
    /// </summary>
    public static void DeleteVacationDate(long employeeId, DateTime vacationDate)
    {
        DateTime normalized = vacationDate.Date;
        using SqliteConnection connection = new(ConnectionString);
        connection.Open();
        using SqliteTransaction transaction = connection.BeginTransaction();
        using (SqliteCommand deleteCommand = connection.CreateCommand())
        {
            deleteCommand.Transaction = transaction;
            deleteCommand.CommandText = @"DELETE FROM EmployeeVacationDates
WHERE EmployeeId=$eid AND VacationDate=$date;";
            deleteCommand.Parameters.AddWithValue("$eid", employeeId);
            deleteCommand.Parameters.AddWithValue("$date", normalized.ToString("yyyy-MM-dd"));
            deleteCommand.ExecuteNonQuery();
        }

        // Cleanup runs even when the DELETE matched nothing, so stray attendance or plan rows for
        // that day are still removed.
        RemoveVacationCompatibilityTables(connection, transaction, employeeId, normalized);
        transaction.Commit();
    }

    /// <summary>
    /// Mirrors one date into a side table depending on where it falls relative to today. Callers
    /// pass a date already cut to midnight, and DateTime.Today is also midnight. So today itself
    /// counts as a used day, e.g. today passes &lt;= Today and tomorrow does not.
    /// </summary>
    private static void SyncVacationCompatibilityTables(SqliteConnection connection, SqliteTransaction transaction, long employeeId, DateTime date)
    {
        if (date <= DateTime.Today)
        {
            using (SqliteCommand attendanceCommand = connection.CreateCommand())
            {
                attendanceCommand.Transaction = transaction;
                // The upsert overwrites whatever status that day already had with 'VACATION' and
                // clears EarlyLeaveTime. Only SavedAt takes the new row's value through excluded.
                attendanceCommand.CommandText = @"INSERT INTO EmployeeAttendance(EmployeeId, WorkDate, Status, EarlyLeaveTime, SavedAt)
VALUES($eid,$date,'VACATION','',$now)
ON CONFLICT(EmployeeId, WorkDate) DO UPDATE SET
    Status='VACATION',
    EarlyLeaveTime='',
    SavedAt=excluded.SavedAt;";
                attendanceCommand.Parameters.AddWithValue("$eid", employeeId);
                attendanceCommand.Parameters.AddWithValue("$date", date.ToString("yyyy-MM-dd"));
                attendanceCommand.Parameters.AddWithValue("$now", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                attendanceCommand.ExecuteNonQuery();
            }

            using SqliteCommand deletePlanCommand = connection.CreateCommand();
            deletePlanCommand.Transaction = transaction;
            deletePlanCommand.CommandText = @"DELETE FROM EmployeeVacationPlans
WHERE EmployeeId=$eid AND VacationDate=$date;";
            deletePlanCommand.Parameters.AddWithValue("$eid", employeeId);
            deletePlanCommand.Parameters.AddWithValue("$date", date.ToString("yyyy-MM-dd"));
            deletePlanCommand.ExecuteNonQuery();
            // Stops here so a past or current day never also gets a plan row.
            return;
        }

        using SqliteCommand futureCommand = connection.CreateCommand();
        futureCommand.Transaction = transaction;
        futureCommand.CommandText = @"INSERT INTO EmployeeVacationPlans(EmployeeId, VacationDate, CreatedAt)
VALUES($eid,$date,$now)
ON CONFLICT(EmployeeId, VacationDate) DO UPDATE SET
    CreatedAt=excluded.CreatedAt;";
        futureCommand.Parameters.AddWithValue("$eid", employeeId);
        futureCommand.Parameters.AddWithValue("$date", date.ToString("yyyy-MM-dd"));
        futureCommand.Parameters.AddWithValue("$now", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        futureCommand.ExecuteNonQuery();
    }

    /// <summary>
    /// Clears both side tables for a date without checking which side of today it falls on, since
    /// it may sit in either. Only attendance rows whose Status is 'VACATION' are deleted, so a day
    /// recorded with another status stays.
    /// </summary>
    private static void RemoveVacationCompatibilityTables(SqliteConnection connection, SqliteTransaction transaction, long employeeId, DateTime date)
    {
        using (SqliteCommand attendanceDelete = connection.CreateCommand())
        {
            attendanceDelete.Transaction = transaction;
            attendanceDelete.CommandText = @"DELETE FROM EmployeeAttendance
WHERE EmployeeId=$eid AND WorkDate=$date AND Status='VACATION';";
            attendanceDelete.Parameters.AddWithValue("$eid", employeeId);
            attendanceDelete.Parameters.AddWithValue("$date", date.ToString("yyyy-MM-dd"));
            attendanceDelete.ExecuteNonQuery();
        }

        using SqliteCommand planDelete = connection.CreateCommand();
        planDelete.Transaction = transaction;
        planDelete.CommandText = @"DELETE FROM EmployeeVacationPlans
WHERE EmployeeId=$eid AND VacationDate=$date;";
        planDelete.Parameters.AddWithValue("$eid", employeeId);
        planDelete.Parameters.AddWithValue("$date", date.ToString("yyyy-MM-dd"));
        planDelete.ExecuteNonQuery();
    }

    /// <summary>
    /// Returns stored vacation days up to and including today, in ascending order. Before reading,
    /// it upserts a 'VACATION' attendance row for each of those days, so a day that was planned and
    /// has since passed gets its attendance row on the next read. The statements run without a
    /// transaction.
    /// </summary>
    public static List<DateTime> GetUsedVacationDates(long employeeId)
    {
        List<DateTime> dates = new();
        using SqliteConnection connection = new(ConnectionString);
        connection.Open();

        using (SqliteCommand syncCommand = connection.CreateCommand())
        {
            syncCommand.CommandText = @"INSERT INTO EmployeeAttendance(EmployeeId, WorkDate, Status, EarlyLeaveTime, SavedAt)
SELECT v.EmployeeId, v.VacationDate, 'VACATION', '', $saved
FROM EmployeeVacationDates v
WHERE v.EmployeeId=$eid AND v.VacationDate <= $today
ON CONFLICT(EmployeeId, WorkDate) DO UPDATE SET
    Status='VACATION',
    EarlyLeaveTime='',
    SavedAt=excluded.SavedAt;";
            syncCommand.Parameters.AddWithValue("$eid", employeeId);
            syncCommand.Parameters.AddWithValue("$today", DateTime.Today.ToString("yyyy-MM-dd"));
            syncCommand.Parameters.AddWithValue("$saved", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            syncCommand.ExecuteNonQuery();
        }

        using SqliteCommand command = connection.CreateCommand();
        // Reads the main table rather than EmployeeAttendance, so the result is exactly the stored
        // days and not the attendance rows.
        command.CommandText = @"SELECT VacationDate
FROM EmployeeVacationDates
WHERE EmployeeId=$eid AND VacationDate <= $today
ORDER BY VacationDate;";
        command.Parameters.AddWithValue("$eid", employeeId);
        command.Parameters.AddWithValue("$today", DateTime.Today.ToString("yyyy-MM-dd"));
        using SqliteDataReader reader = command.ExecuteReader();
        while (reader.Read())
            dates.Add(DateTime.Parse(reader.GetString(0), System.Globalization.CultureInfo.InvariantCulture));
        return dates;
    }

    /// <summary>
    /// Returns stored vacation days strictly after today from the main table, ascending. With
    /// GetUsedVacationDates it splits the stored days at today with no overlap.
    /// </summary>
    public static List<DateTime> GetVacationPlanDates(long employeeId)
    {
        List<DateTime> dates = new();
        using SqliteConnection connection = new(ConnectionString);
        connection.Open();
        using SqliteCommand command = connection.CreateCommand();
        command.CommandText = @"SELECT VacationDate
FROM EmployeeVacationDates
WHERE EmployeeId=$eid AND VacationDate > $today
ORDER BY VacationDate;";
        command.Parameters.AddWithValue("$eid", employeeId);
        command.Parameters.AddWithValue("$today", DateTime.Today.ToString("yyyy-MM-dd"));
        using SqliteDataReader reader = command.ExecuteReader();
        while (reader.Read())
            dates.Add(DateTime.Parse(reader.GetString(0), System.Globalization.CultureInfo.InvariantCulture));
        return dates;
    }

    /// <summary>
    /// Saves lists of used and planned days in one transaction. It only adds or refreshes rows;
    /// days missing from both lists are not deleted.
    /// </summary>
    public static void CommitVacationDates(long employeeId, IEnumerable<DateTime> usedDates, IEnumerable<DateTime> plannedDates)
    {
        // Used days after today are dropped, not moved to the planned list. Distinct runs after
        // .Date, so two times on the same day collapse to one entry.
        List<DateTime> used = usedDates
            .Select(x => x.Date)
            .Where(x => x <= DateTime.Today)
            .Distinct()
            .OrderBy(x => x)
            .ToList();

        // A planned value dated today fails the > Today test and is dropped. For example, today at
        // 18:00 becomes today at midnight and is excluded.
        List<DateTime> planned = plannedDates
            .Select(x => x.Date)
            .Where(x => x > DateTime.Today)
            .Distinct()
            .OrderBy(x => x)
            .ToList();

        using SqliteConnection connection = new(ConnectionString);
        connection.Open();
        using SqliteTransaction transaction = connection.BeginTransaction();

        // The dates themselves, which the read methods query; attendance and plans below follow them
        foreach (DateTime day in used.Concat(planned))
        {
            using SqliteCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = @"INSERT INTO EmployeeVacationDates(EmployeeId, VacationDate, CreatedAt)
VALUES($eid,$date,$now)
ON CONFLICT(EmployeeId, VacationDate) DO UPDATE SET
    CreatedAt=excluded.CreatedAt;";
            command.Parameters.AddWithValue("$eid", employeeId);
            command.Parameters.AddWithValue("$date", day.ToString("yyyy-MM-dd"));
            command.Parameters.AddWithValue("$now", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            command.ExecuteNonQuery();
        }

        // Each used day gets a 'VACATION' attendance row that overwrites any existing status for
        // that day.
        foreach (DateTime day in used)
        {
            using SqliteCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = @"INSERT INTO EmployeeAttendance(EmployeeId, WorkDate, Status, EarlyLeaveTime, SavedAt)
VALUES($eid,$date,'VACATION','',$saved)
ON CONFLICT(EmployeeId, WorkDate) DO UPDATE SET
    Status='VACATION',
    EarlyLeaveTime='',
    SavedAt=excluded.SavedAt;";
            command.Parameters.AddWithValue("$eid", employeeId);
            command.Parameters.AddWithValue("$date", day.ToString("yyyy-MM-dd"));
            command.Parameters.AddWithValue("$saved", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            command.ExecuteNonQuery();
        }

        // Each planned day gets a plan row, and an existing one only has its CreatedAt refreshed.
        foreach (DateTime day in planned)
        {
            using SqliteCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = @"INSERT INTO EmployeeVacationPlans(EmployeeId, VacationDate, CreatedAt)
VALUES($eid,$date,$now)
ON CONFLICT(EmployeeId, VacationDate) DO UPDATE SET
    CreatedAt=excluded.CreatedAt;";
            command.Parameters.AddWithValue("$eid", employeeId);
            command.Parameters.AddWithValue("$date", day.ToString("yyyy-MM-dd"));
            command.Parameters.AddWithValue("$now", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            command.ExecuteNonQuery();
        }

        transaction.Commit();
    }

    /// <summary>
    /// Delegates to SaveUsedVacationDates, which keeps only days up to today.
    /// </summary>
    public static void AddUsedVacationDates(long employeeId, IEnumerable<DateTime> dates)
    {
        SaveUsedVacationDates(employeeId, dates);
    }

    /// <summary>
    /// Delegates to SavePlannedVacationDates, which keeps only days after today.
    /// </summary>
    public static void AddPlannedVacationDates(long employeeId, IEnumerable<DateTime> dates)
    {
        SavePlannedVacationDates(employeeId, dates);
    }

    /// <summary>
    /// Merges both lists and writes each distinct day to the main table. Attendance rows are added
    /// only for days on or before today, decided per day below rather than by which argument the
    /// day came from. No EmployeeVacationPlans rows are written here.
    /// </summary>
    public static void SaveVacationBatch(long employeeId, IEnumerable<DateTime> usedDates, IEnumerable<DateTime> plannedDates)
    {
        List<DateTime> dates = usedDates.Concat(plannedDates)
            .Select(x => x.Date)
            .Distinct()
            .OrderBy(x => x)
            .ToList();

        // With no dates, it returns before opening a connection, so an empty call touches nothing.
        if (dates.Count == 0) return;

        using SqliteConnection connection = new(ConnectionString);
        connection.Open();
        using SqliteTransaction transaction = connection.BeginTransaction();

        foreach (DateTime day in dates)
        {
            using SqliteCommand insertCommand = connection.CreateCommand();
            insertCommand.Transaction = transaction;
            insertCommand.CommandText = @"INSERT INTO EmployeeVacationDates(EmployeeId, VacationDate, CreatedAt)
VALUES($eid,$date,$now)
ON CONFLICT(EmployeeId, VacationDate) DO UPDATE SET
    CreatedAt=excluded.CreatedAt;";
            insertCommand.Parameters.AddWithValue("$eid", employeeId);
            insertCommand.Parameters.AddWithValue("$date", day.ToString("yyyy-MM-dd"));
            insertCommand.Parameters.AddWithValue("$now", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            insertCommand.ExecuteNonQuery();

            // Today's date counts as used here, matching SyncVacationCompatibilityTables.
            if (day <= DateTime.Today)
            {
                using SqliteCommand command = connection.CreateCommand();
                command.Transaction = transaction;
                command.CommandText = @"INSERT INTO EmployeeAttendance(EmployeeId, WorkDate, Status, EarlyLeaveTime, SavedAt)
VALUES($eid,$date,'VACATION','',$saved)
ON CONFLICT(EmployeeId, WorkDate) DO UPDATE SET
    Status='VACATION',
    EarlyLeaveTime='',
    SavedAt=excluded.SavedAt;";
                command.Parameters.AddWithValue("$eid", employeeId);
                command.Parameters.AddWithValue("$date", day.ToString("yyyy-MM-dd"));
                command.Parameters.AddWithValue("$saved", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                command.ExecuteNonQuery();
            }
        }

        transaction.Commit();
    }

    /// <summary>
    /// Keeps only days up to today and passes an empty planned list to the batch save.
    /// </summary>
    public static void SaveUsedVacationDates(long employeeId, IEnumerable<DateTime> dates)
    {
        List<DateTime> target = dates.Select(x => x.Date).Where(x => x <= DateTime.Today).Distinct().ToList();
        SaveVacationBatch(employeeId, target, Array.Empty<DateTime>());
    }

    /// <summary>
    /// Keeps only days after today and passes an empty used list to the batch save.
    /// </summary>
    public static void SavePlannedVacationDates(long employeeId, IEnumerable<DateTime> dates)
    {
        List<DateTime> target = dates.Select(x => x.Date).Where(x => x > DateTime.Today).Distinct().ToList();
        SaveVacationBatch(employeeId, Array.Empty<DateTime>(), target);
    }

    /// <summary>
    /// Accepts days on either side of today and splits them at today. The batch save then writes
    /// all of them to the main table, and attendance rows only for the used ones.
    /// </summary>
    public static void SaveVacationPlanDates(long employeeId, IEnumerable<DateTime> dates)
    {
        List<DateTime> normalized = dates.Select(x => x.Date).Distinct().ToList();
        SaveVacationBatch(
            employeeId,
            normalized.Where(x => x <= DateTime.Today),
            normalized.Where(x => x > DateTime.Today)
        );
    }

    /// <summary>
    /// Inserts six demo expenses tagged CreatedBy='DEMO'. Without force, this happens at most once,
    /// guarded by the SampleExpensesSeededV1 setting and by any existing DEMO rows. With force,
    /// existing DEMO rows are deleted and the six are inserted again.
    /// </summary>
    public static void EnsureSampleExpenseData(bool force = false)
    {
        using SqliteConnection connection = new(ConnectionString);
        connection.Open();

        if (!force)
        {
            // The setting is read with "0" as the fallback. Only the exact value "1" skips
            // seeding.
            string seeded = GetSetting("SampleExpensesSeededV1", "0");
            if (seeded == "1")
            {
                return;
            }
        }

        using SqliteTransaction transaction = connection.BeginTransaction();
        
        // 강제 초기화(force=true) 시에는 기존 더미 지출도 완전히 삭제
        if (force)
        {
            using SqliteCommand deleteCmd = connection.CreateCommand();
            deleteCmd.Transaction = transaction;
            deleteCmd.CommandText = "DELETE FROM Expenses WHERE CreatedBy='DEMO';";
            deleteCmd.ExecuteNonQuery();
        }
        else
        {
            using SqliteCommand checkCmd = connection.CreateCommand();
            checkCmd.Transaction = transaction;
            checkCmd.CommandText = "SELECT COUNT(*) FROM Expenses WHERE CreatedBy='DEMO';";
            int existing = Convert.ToInt32(checkCmd.ExecuteScalar());
            // DEMO rows already exist without the flag, so no rows are added and only the flag is
            // set.
            if (existing > 0)
            {
                // The commit has nothing to write; it ends the transaction before the setting is
                // stored.
                transaction.Commit();
                SetSetting("SampleExpensesSeededV1", "1");
                return;
            }
        }

        DateTime today = DateTime.Today;
        // The dates are relative to today. So on the 2nd of a month, the AddDays(-3) entry falls
        // in the previous month, and the rent entry on the 1st falls within the last few days.
        var items = new[]
        {
            new { Date = today, Desc = "식재료 추가 구입", Category = "SUPPLY", Amount = 685m },
            new { Date = today, Desc = "배달 포장용기 구입", Category = "SUPPLY", Amount = 320m },
            new { Date = today, Desc = "기타 소모품", Category = "OTHER", Amount = 180m },
            new { Date = today.AddDays(-1), Desc = "전기요금", Category = "UTILITY", Amount = 1450m },
            new { Date = today.AddDays(-3), Desc = "가스비", Category = "UTILITY", Amount = 920m },
            new { Date = new DateTime(today.Year, today.Month, 1), Desc = "월 임대료", Category = "RENT", Amount = 25000m },
        };

        foreach (var item in items)
        {
            using SqliteCommand insert = connection.CreateCommand();
            insert.Transaction = transaction;
            insert.CommandText = @"INSERT INTO Expenses(ExpenseDate,TemplateId,Description,Category,Amount,CreatedBy,CreatedAt)
VALUES($date,NULL,$desc,$cat,$amount,'DEMO',$now);";
            insert.Parameters.AddWithValue("$date", item.Date.ToString("yyyy-MM-dd"));
            insert.Parameters.AddWithValue("$desc", item.Desc);
            insert.Parameters.AddWithValue("$cat", item.Category);
            // The decimal amount is stored as a double. Whole amounts such as 685 convert exactly.
            insert.Parameters.AddWithValue("$amount", Convert.ToDouble(item.Amount));
            insert.Parameters.AddWithValue("$now", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            insert.ExecuteNonQuery();
        }

        transaction.Commit();
        // The flag is written after Commit and outside the transaction. If this call throws, the
        // rows stay, and the next non-forced call finds them and sets the flag then.
        SetSetting("SampleExpensesSeededV1", "1");
    }

    /// <summary>
    /// Upserts one payroll snapshot keyed on employee, period start and period end. Saving the same
    /// period again replaces every figure and CalculatedAt instead of adding a row. It is a single
    /// statement, so no explicit transaction is used.
    /// </summary>
    public static void SavePayrollSnapshot(EmployeePayrollSnapshot snapshot)
    {
        using SqliteConnection connection = new(ConnectionString);
        connection.Open();

        using SqliteCommand command = connection.CreateCommand();
        command.CommandText = @"INSERT INTO EmployeePayrollSnapshots(
    EmployeeId, PeriodStart, PeriodEnd, DailyRate, AccruedDays,
    AbsentDays, VacationDays, BaseAccrued, VacationPremium,
    TotalAccrued, CalculatedAt
)
VALUES($eid,$ps,$pe,$dr,$ad,$abs,$vac,$base,$premium,$total,$now)
ON CONFLICT(EmployeeId, PeriodStart, PeriodEnd) DO UPDATE SET
    DailyRate=excluded.DailyRate,
    AccruedDays=excluded.AccruedDays,
    AbsentDays=excluded.AbsentDays,
    VacationDays=excluded.VacationDays,
    BaseAccrued=excluded.BaseAccrued,
    VacationPremium=excluded.VacationPremium,
    TotalAccrued=excluded.TotalAccrued,
    CalculatedAt=excluded.CalculatedAt;";
        command.Parameters.AddWithValue("$eid", snapshot.EmployeeId);
        // Period bounds are stored as dates only, so snapshots whose periods differ only in time
        // of day share one key.
        command.Parameters.AddWithValue("$ps", snapshot.PeriodStart.ToString("yyyy-MM-dd"));
        command.Parameters.AddWithValue("$pe", snapshot.PeriodEnd.ToString("yyyy-MM-dd"));
        // Money values go in as doubles, so an amount with many decimal places may not read back
        // as exactly the same decimal.
        command.Parameters.AddWithValue("$dr", Convert.ToDouble(snapshot.DailyRate));
        command.Parameters.AddWithValue("$ad", snapshot.AccruedDays);
        command.Parameters.AddWithValue("$abs", snapshot.AbsentDays);
        command.Parameters.AddWithValue("$vac", snapshot.VacationDays);
        command.Parameters.AddWithValue("$base", Convert.ToDouble(snapshot.BaseAccrued));
        command.Parameters.AddWithValue("$premium", Convert.ToDouble(snapshot.VacationPremium));
        command.Parameters.AddWithValue("$total", Convert.ToDouble(snapshot.TotalAccrued));
        command.Parameters.AddWithValue("$now", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        command.ExecuteNonQuery();
    }
}
