/*
 * Checks daily attendance and vacation dates for two active employees saved in the constructor.
 * Attendance covers saving a day, reading it back and replacing it. Vacation dates cover adding,
 * moving, deleting and committing, the split between used (past) and planned (future) dates, the
 * overview of planned vacations, and what happens to an employee who is terminated. The
 * DatabaseTest base constructor resets the database before this class's constructor saves the
 * employees, so each test starts with just these two.
 */
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using Xunit;

namespace RestaurantPOS.Tests;

public class VacationAttendanceTests : DatabaseTest
{
    /// <summary>
    /// Both employees share a start date, so only their ids and names tell them apart.
    /// </summary>
    private readonly EmployeeConfig _ana = new() { Name = "Ana", StartDate = new DateTime(2024, 1, 8), IsActive = true };
    private readonly EmployeeConfig _luis = new() { Name = "Luis", StartDate = new DateTime(2024, 1, 8), IsActive = true };

    /// <summary>
    /// SaveEmployees fills in the Id of each object, and the tests use those Ids.
    /// </summary>
    public VacationAttendanceTests() => DatabaseService.SaveEmployees(new[] { _ana, _luis });

    /// <summary>
    /// The status goes through SetStatus rather than an initializer. The leave time is passed in as
    /// given.
    /// </summary>
    private static AttendanceEntryRow Row(EmployeeConfig employee, string status, string? earlyLeaveTime = null)
    {
        var row = new AttendanceEntryRow { EmployeeId = employee.Id, EmployeeName = employee.Name, EarlyLeaveTime = earlyLeaveTime };
        row.SetStatus(status);
        return row;
    }

    [Fact]
    public void The_attendance_of_a_day_is_saved_and_read_back()
    {
        var day = new DateTime(2025, 5, 12);

        // The first employee is present. The second left early at 15:00.
        DatabaseService.SaveAttendance(day, new[] { Row(_ana, "PRESENT"), Row(_luis, "EARLY", "15:00") });

        var records = DatabaseService.GetAttendanceForDate(day).ToDictionary(r => r.EmployeeId);
        Assert.Equal("PRESENT", records[_ana.Id].Status);
        Assert.Equal(("EARLY", "15:00"), (records[_luis.Id].Status, records[_luis.Id].EarlyLeaveTime));
        // The per-employee query over the preceding week includes the saved day.
        Assert.Single(DatabaseService.GetAttendance(_luis.Id, day.AddDays(-7), day));
    }

    [Fact]
    public void Saving_a_day_again_replaces_its_entries_and_keeps_a_leave_time_only_for_early_leave()
    {
        var day = new DateTime(2025, 5, 12);
        DatabaseService.SaveAttendance(day, new[] { Row(_ana, "EARLY", "14:30") });

        // Saving the same day again replaces the earlier entry. The 14:30 is not kept once the
        // status is ABSENT, and it reads back as an empty string, not null.
        DatabaseService.SaveAttendance(day, new[] { Row(_ana, "ABSENT", "14:30") });

        var record = Assert.Single(DatabaseService.GetAttendanceForDate(day));
        Assert.Equal(("ABSENT", ""), (record.Status, record.EarlyLeaveTime));
    }

    [Fact]
    public void A_vacation_date_is_added_moved_deleted_and_checked()
    {
        // Both dates lie in the future, so they count as planned dates.
        var first = DateTime.Today.AddDays(10);
        var moved = DateTime.Today.AddDays(12);

        DatabaseService.AddVacationDate(_ana.Id, first);
        Assert.True(DatabaseService.VacationDateExists(_ana.Id, first));

        // Moving removes the old date and leaves only the new one in the plan.
        DatabaseService.UpdateVacationDate(_ana.Id, first, moved);
        Assert.False(DatabaseService.VacationDateExists(_ana.Id, first));
        Assert.Equal(new[] { moved }, DatabaseService.GetVacationPlanDates(_ana.Id));

        DatabaseService.DeleteVacationDate(_ana.Id, moved);
        Assert.False(DatabaseService.VacationDateExists(_ana.Id, moved));
    }

    [Fact]
    public void A_vacation_date_cannot_be_added_twice_nor_moved_onto_a_taken_or_from_a_missing_date()
    {
        var day = DateTime.Today.AddDays(3);
        var other = DateTime.Today.AddDays(4);
        DatabaseService.AddVacationDate(_ana.Id, day);
        DatabaseService.AddVacationDate(_ana.Id, other);

        // Nine hours later on the same day still counts as the same date, so dates are compared by
        // day only.
        Assert.Throws<InvalidOperationException>(() => DatabaseService.AddVacationDate(_ana.Id, day.AddHours(9)));
        // Moving onto a date that is already taken throws, as does moving from a date that does
        // not exist.
        Assert.Throws<InvalidOperationException>(() => DatabaseService.UpdateVacationDate(_ana.Id, day, other));
        Assert.Throws<InvalidOperationException>(() => DatabaseService.UpdateVacationDate(_ana.Id, day.AddDays(30), day.AddDays(31)));
        // Vacation dates belong to one employee, so another employee has none on that day.
        Assert.False(DatabaseService.VacationDateExists(_luis.Id, day));
    }

    [Fact]
    public void A_vacation_day_already_past_counts_as_used_and_marks_that_day_in_attendance()
    {
        var past = DateTime.Today.AddDays(-2);
        var future = DateTime.Today.AddDays(2);
        DatabaseService.AddVacationDate(_ana.Id, past);
        DatabaseService.AddVacationDate(_ana.Id, future);

        // Dates before today come back as used and later dates as planned.
        Assert.Equal(new[] { past }, DatabaseService.GetUsedVacationDates(_ana.Id));
        Assert.Equal(new[] { future }, DatabaseService.GetVacationPlanDates(_ana.Id));
        // A past vacation date also shows as a VACATION attendance record for that day, and
        // deleting the date removes that record too.
        Assert.Equal("VACATION", Assert.Single(DatabaseService.GetAttendanceForDate(past)).Status);

        DatabaseService.DeleteVacationDate(_ana.Id, past);
        Assert.Empty(DatabaseService.GetAttendanceForDate(past));
    }

    [Fact]
    public void Committed_vacation_dates_are_read_back_as_used_and_planned()
    {
        var past = DateTime.Today.AddDays(-3);
        var future = DateTime.Today.AddDays(3);

        // The first list gives the used dates and the second the planned ones. Each reads back
        // through the same queries as dates added one at a time.
        DatabaseService.CommitVacationDates(_ana.Id, new[] { past }, new[] { future });

        Assert.Equal(new[] { past }, DatabaseService.GetUsedVacationDates(_ana.Id));
        Assert.Equal(new[] { future }, DatabaseService.GetVacationPlanDates(_ana.Id));
    }

    [Fact]
    public void The_planned_vacation_overview_lists_active_employees_from_a_date_on()
    {
        var from = DateTime.Today.AddDays(5);
        // The day before from is left out. The rest are ordered by date, so the second employee's
        // date from comes ahead of the first employee's from + 2.
        DatabaseService.AddVacationDate(_ana.Id, from.AddDays(-1));
        DatabaseService.AddVacationDate(_ana.Id, from.AddDays(2));
        DatabaseService.AddVacationDate(_luis.Id, from);

        var overview = DatabaseService.GetAllPlannedVacations(from);

        Assert.Equal(new[] { ("Luis", from), ("Ana", from.AddDays(2)) }, overview.Select(r => (r.EmployeeName, r.VacationDate)));
    }

    [Fact]
    public void A_former_employee_drops_out_of_the_planned_vacation_overview()
    {
        DatabaseService.AddVacationDate(_luis.Id, DateTime.Today.AddDays(1));
        // Once terminated, the employee's future date no longer appears in the overview, because
        // it lists active employees only.
        DatabaseService.ProcessTermination(_luis, new TerminationCalculation { TerminationDate = DateTime.Today }, "admin");

        Assert.Empty(DatabaseService.GetAllPlannedVacations(DateTime.Today));
    }
}
