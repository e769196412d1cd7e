/*
 * Checks the service's smaller record keepers on a fresh database per test: cash movements and
 * their audit entries, print failures until they are resolved, four-digit mobile PINs per
 * employee, and the wipe of sales data. The last test writes one row into each area and then
 * checks which areas DeleteAllSalesAndExpenses empties and which it leaves alone.
 */
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using Xunit;

namespace RestaurantPOS.Tests;

public class OperationsTests : DatabaseTest
{
    [Fact]
    public void Cash_movements_add_up_to_their_net_and_are_written_to_the_audit_log()
    {
        // Starting one minute back keeps both movements written just below inside the window that
        // GetCashMovementNet sums.
        var start = DateTime.Now.AddMinutes(-1);

        DatabaseService.AddCashMovement("IN", 300m, "fondo", "Ana");
        DatabaseService.AddCashMovement("OUT", 120.5m, "hielo", "Luis");

        // IN adds and OUT subtracts: 300 - 120.5 = 179.5.
        Assert.Equal(179.5m, DatabaseService.GetCashMovementNet(start));
        var logs = DatabaseService.LoadAuditLogs();
        // The OUT entry, written second, is listed first, so LoadAuditLogs returns the newest
        // entry first. The action is CASH_ plus the movement type.
        Assert.Equal(new[] { ("Luis", "CASH_OUT"), ("Ana", "CASH_IN") }, logs.Select(l => (l.Employee, l.Action)));
        // The movement's reason text ends up in the audit entry's Details, which is why logs[0]
        // (the OUT entry) contains "hielo".
        Assert.Contains("hielo", logs[0].Details);
    }

    [Fact]
    public void A_print_failure_is_logged_and_leaves_the_list_once_resolved()
    {
        // The arguments are the printer target, table number, guest and printed payload, in that
        // order, matching the tuple checked below.
        DatabaseService.AddPrintFailure("주방", "7", "A", "2 x Bulgogi");

        var failure = Assert.Single(DatabaseService.LoadPrintFailures());
        Assert.Equal(("주방", "7", "A", "2 x Bulgogi", false), (failure.PrinterTarget, failure.TableNumber, failure.Guest, failure.Payload, failure.Resolved));

        // LoadPrintFailures lists only unresolved failures, so resolving the single one empties
        // the list.
        DatabaseService.ResolvePrintFailure(failure.Id);
        Assert.Empty(DatabaseService.LoadPrintFailures());
    }

    [Fact]
    public void Each_active_employee_gets_a_lasting_mobile_pin_that_identifies_them()
    {
        var ana = new EmployeeConfig { Name = "Ana", IsActive = true };
        var luis = new EmployeeConfig { Name = "Luis", IsActive = true };
        // SaveEmployees fills in the Id of the objects it is given, since those Ids are read right
        // after.
        DatabaseService.SaveEmployees(new[] { ana, luis });

        string pin = DatabaseService.GetMobilePin(ana.Id);

        Assert.Matches("^[0-9]{4}$", pin);
        // Asking again returns the same PIN, and two employees get different ones. The PIN
        // validates only for its own employee and maps back to that employee.
        Assert.Equal(pin, DatabaseService.GetMobilePin(ana.Id));
        Assert.NotEqual(pin, DatabaseService.GetMobilePin(luis.Id));
        Assert.True(DatabaseService.ValidateMobilePin(ana.Id, pin));
        Assert.False(DatabaseService.ValidateMobilePin(luis.Id, pin));
        Assert.Equal(ana.Id, DatabaseService.FindActiveEmployeeByMobilePin(pin)?.Id);
    }

    [Fact]
    public void A_former_employee_is_no_longer_found_by_their_mobile_pin()
    {
        var ana = new EmployeeConfig { Name = "Ana", IsActive = true };
        DatabaseService.SaveEmployees(new[] { ana });
        string pin = DatabaseService.GetMobilePin(ana.Id);

        // Only the termination date is set. After the termination the PIN no longer finds anyone,
        // because the lookup covers active employees only.
        DatabaseService.ProcessTermination(ana, new TerminationCalculation { TerminationDate = DateTime.Today }, "admin");

        Assert.Null(DatabaseService.FindActiveEmployeeByMobilePin(pin));
    }

    [Fact]
    public void Deleting_all_sales_and_expenses_keeps_employees_and_unrelated_audit_entries()
    {
        DatabaseService.SaveEmployees(new[] { new EmployeeConfig { Name = "Ana", IsActive = true } });
        // One row is written into every area: session, payment, expense, cash movement, print
        // failure, open order, plus an audit entry unrelated to sales.
        DatabaseService.OpenBusinessSession(100m, "admin");
        DatabaseService.SavePayment(new PaymentRecord { TableNumber = "1", PaymentMethod = "CASH", BaseAmount = 50m, TotalPaid = 50m, CreatedAt = DateTime.Now });
        DatabaseService.AddExpense(DateTime.Today, null, "Gas", "UTILITY", 900m, "admin");
        DatabaseService.AddCashMovement("IN", 10m, "", "admin");
        DatabaseService.AddPrintFailure("바", "1", "A", "Soju");
        DatabaseService.SaveOpenOrder(new RestaurantTable { Id = 1, TableNumber = "1", IsOrderStarted = true });
        DatabaseService.AddAudit("admin", "EMPLOYEE_SAVED", "", "Ana");

        DatabaseService.DeleteAllSalesAndExpenses();

        var (from, to) = (DateTime.Today, DateTime.Today.AddDays(1));
        // Each of these reads covers today, where all the seeded rows fall, so an empty or zero
        // result means the rows were removed.
        Assert.Empty(DatabaseService.GetSalesSummary(from, to));
        Assert.Empty(DatabaseService.GetExpenses(from, to));
        Assert.Null(DatabaseService.GetOpenBusinessSession());
        Assert.Equal(0m, DatabaseService.GetCashMovementNet(from));
        Assert.Empty(DatabaseService.LoadPrintFailures());
        Assert.Empty(DatabaseService.LoadOpenOrders());
        // The CASH_IN audit entry written by AddCashMovement is gone, while the EMPLOYEE_SAVED
        // entry and the employee themselves remain.
        Assert.Equal("EMPLOYEE_SAVED", Assert.Single(DatabaseService.LoadAuditLogs()).Action);
        Assert.Single(DatabaseService.LoadEmployees());
    }
}
