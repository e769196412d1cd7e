/*
 * Checks how DatabaseService keeps employees, their linked POS users and terminations together.
 * Saving gives the objects their Ids. An employee left out of a later save drops from
 * LoadEmployees, and its POS user is kept but deactivated. An inactive employee with a termination
 * date is listed by LoadFormerEmployees and survives saves that omit it, and a blank-named entry
 * is not listed. ProcessTermination records the settlement and moves the employee from the active
 * list to the former list.
 */
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using Xunit;

namespace RestaurantPOS.Tests;

public class EmployeesTests : DatabaseTest
{
    /// <summary>
    /// Fixed pay, start date, schedule and pay day; WeeklyPayDay 5 is checked again after an edit
    /// to prove it is kept.
    /// </summary>
    private static EmployeeConfig Employee(string name, bool active = true) => new()
    {
        Name = name, WeeklyPay = 2100m, StartDate = new DateTime(2024, 3, 1), WorkDays = "MON,TUE,WED",
        WorkStartTime = "09:00", WorkEndTime = "17:00", WeeklyPayDay = 5, IsActive = active
    };

    [Fact]
    public void Employees_are_saved_edited_and_removed_with_their_pos_users_kept_in_step()
    {
        var ana = Employee("Ana");
        var luis = Employee("Luis");
        DatabaseService.SaveEmployees(new[] { ana, luis });
        // The first save creates a POS user for each employee, active and marked as linked.
        Assert.All(DatabaseService.LoadPosUsers(), u => Assert.True(u.IsActive && u.IsEmployeeLinked));

        ana.Name = "Ana María";
        ana.WeeklyPay = 2500m;
        // Only Ana is passed, so Luis counts as removed from the roster.
        DatabaseService.SaveEmployees(new[] { ana });

        var saved = Assert.Single(DatabaseService.LoadEmployees());
        Assert.Equal(("Ana María", 2500m, 5), (saved.Name, saved.WeeklyPay, saved.WeeklyPayDay));
        var users = DatabaseService.LoadPosUsers();
        Assert.True(users.Single(u => u.EmployeeId == ana.Id).IsActive);
        Assert.Equal("Ana María", users.Single(u => u.EmployeeId == ana.Id).Name);
        // Luis's user is still found, so it is deactivated and not deleted.
        Assert.False(users.Single(u => u.EmployeeId == luis.Id).IsActive);
    }

    [Fact]
    public void A_former_employee_is_listed_apart_and_survives_a_save_that_leaves_it_out()
    {
        var former = Employee("Pedro", active: false);
        former.TerminationDate = new DateTime(2025, 1, 31);
        var ana = Employee("Ana");
        DatabaseService.SaveEmployees(new[] { ana, former });

        // Pedro is left out and a whitespace-only name is included; neither of them may appear in
        // the active list.
        DatabaseService.SaveEmployees(new[] { ana, Employee("Rosa"), new EmployeeConfig { Name = "  " } });

        Assert.Equal(new[] { "Ana", "Rosa" }, DatabaseService.LoadEmployees().Select(e => e.Name));
        var listed = Assert.Single(DatabaseService.LoadFormerEmployees());
        Assert.Equal(("Pedro", new DateTime(2025, 1, 31)), (listed.Name, listed.TerminationDate));
    }

    [Fact]
    public void A_termination_is_processed_and_listed_and_the_employee_leaves_the_active_list()
    {
        var ana = Employee("Ana");
        DatabaseService.SaveEmployees(new[] { ana });
        var calculation = new TerminationCalculation
        {
            EmployeeId = ana.Id, TerminationDate = new DateTime(2025, 6, 15), PendingWage = 900m,
            AguinaldoProportional = 400m, VacationPay = 300m, VacationPremium = 75m, FiniquitoTotal = 1675m, GrandTotal = 1675m
        };

        // The calculation sets no reason, yet VOLUNTARY is what gets recorded, as asserted below.
        DatabaseService.ProcessTermination(ana, calculation, "admin");

        var record = Assert.Single(DatabaseService.GetTerminationRecords());
        // The name and start date in the record come from the employee, since the calculation
        // carries neither.
        Assert.Equal((ana.Id, "Ana", new DateTime(2024, 3, 1)), (record.EmployeeId, record.EmployeeName, record.StartDate));
        Assert.Equal((1675m, 900m, "VOLUNTARY", "admin"), (record.GrandTotal, record.PendingWage, record.Reason, record.ProcessedBy));
        Assert.Empty(DatabaseService.LoadEmployees());
        Assert.Equal(new DateTime(2025, 6, 15), Assert.Single(DatabaseService.LoadFormerEmployees()).TerminationDate);
    }
}
