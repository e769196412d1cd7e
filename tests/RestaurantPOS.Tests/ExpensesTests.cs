/*
 * Checks expense templates and recorded expenses in DatabaseService. Saving templates assigns
 * their Ids and updates them on a later save. LoadExpenseTemplates returns only active templates
 * unless activeOnly is false. GetExpenses returns a period's expenses, and DeleteExpense removes
 * one by the Id that AddExpense returned.
 */
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using Xunit;

namespace RestaurantPOS.Tests;

public class ExpensesTests : DatabaseTest
{
    [Fact]
    public void Expense_templates_are_saved_with_their_default_amount_and_loaded_and_inactive_ones_only_on_request()
    {
        var rent = new ExpenseTemplate { Name = "Renta", Category = "RENT", Frequency = "MONTHLY", DefaultAmount = 25000m };
        var gas = new ExpenseTemplate { Name = "Gas", Category = "UTILITY", Frequency = "WEEKLY", IsActive = false };
        DatabaseService.SaveExpenseTemplates(new[] { rent, gas });

        rent.Name = "Renta local";
        rent.DefaultAmount = 26500.5m;
        // Only rent is passed the second time, and gas is still listed below, so a template's
        // absence from a save does not remove it.
        DatabaseService.SaveExpenseTemplates(new[] { rent });

        Assert.True(rent.Id > 0 && gas.Id > 0);
        var active = Assert.Single(DatabaseService.LoadExpenseTemplates());
        Assert.Equal(("Renta local", "RENT", "MONTHLY", 26500.5m), (active.Name, active.Category, active.Frequency, active.DefaultAmount));
        Assert.Equal(new[] { "Gas", "Renta local" }, DatabaseService.LoadExpenseTemplates(activeOnly: false).Select(t => t.Name));
    }

    [Fact]
    public void The_expenses_of_a_period_are_listed_up_to_but_not_including_its_end_and_can_be_deleted()
    {
        var template = new ExpenseTemplate { Name = "Renta", Category = "RENT" };
        DatabaseService.SaveExpenseTemplates(new[] { template });
        long rent = DatabaseService.AddExpense(new DateTime(2025, 3, 1), template.Id, "Renta marzo", "RENT", 25000m, "admin");
        DatabaseService.AddExpense(new DateTime(2025, 3, 15), null, "Gas", "UTILITY", 920.5m, "admin");
        DatabaseService.AddExpense(new DateTime(2025, 4, 1), null, "Renta abril", "RENT", 25000m, "admin");

        // The April 1 expense falls on the end date and is excluded: the start is inclusive and
        // the end exclusive.
        var march = DatabaseService.GetExpenses(new DateTime(2025, 3, 1), new DateTime(2025, 4, 1));

        Assert.Equal(new[] { "Gas", "Renta marzo" }, march.Select(e => e.Description));
        // An expense added without a template keeps a null TemplateId, not 0.
        Assert.Equal((920.5m, (long?)null), (march[0].Amount, march[0].TemplateId));
        Assert.Equal(template.Id, march[1].TemplateId);

        DatabaseService.DeleteExpense(rent);
        // Deleting the March rent leaves only the gas expense in March.
        Assert.Single(DatabaseService.GetExpenses(new DateTime(2025, 3, 1), new DateTime(2025, 4, 1)));
    }
}
