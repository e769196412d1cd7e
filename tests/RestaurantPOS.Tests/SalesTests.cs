/*
 * Checks the sales reports that DatabaseService builds from saved payments and their items: totals
 * by day, by payment method and by product, the per-day management list with line items, and soft
 * deletion. It also checks that a soft-deleted sale drops out of every summary. Sale() derives the
 * amounts from the items, so each payment's base and total agree with its lines.
 */
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using Xunit;

namespace RestaurantPOS.Tests;

public class SalesTests : DatabaseTest
{
    private static readonly DateTime Day = new(2025, 4, 10);

    /// <summary>
    /// BaseAmount is the sum of the item totals, and TotalPaid adds the tip. For example, 2 × 50
    /// with a 10 tip gives 100 and 110. The new payment's id is returned.
    /// </summary>
    private static long Sale(string method, string cardType, decimal tip, DateTime at, params OrderItem[] items) =>
        DatabaseService.SavePayment(new PaymentRecord
        {
            TableNumber = "5", OrderGroupName = "A", PaymentMethod = method, CardType = cardType,
            BaseAmount = items.Sum(i => i.Total), TipAmount = tip, TotalPaid = items.Sum(i => i.Total) + tip,
            PosUserId = 1, PosUserName = "Ana", CreatedAt = at
        }, items);

    private static OrderItem Item(string name, int quantity, decimal unitPrice) =>
        new() { ProductName = name, Category = "COMIDA", Quantity = quantity, UnitPrice = unitPrice };

    /// <summary>
    /// Three sales fall on Day: 100 cash with a 10 tip, 200 credit with a 20 tip, and 50 debit. One
    /// cash sale of 30 falls on the next day. Day therefore totals 350, with 30 in tips over 3
    /// transactions.
    /// </summary>
    private void SaveDaysSales()
    {
        Sale("CASH", "", 10m, Day.AddHours(13), Item("Soju", 2, 50m));
        Sale("CARD", "CREDIT", 20m, Day.AddHours(14), Item("Bulgogi", 1, 200m));
        Sale("CARD", "DEBIT", 0m, Day.AddHours(15), Item("Soju", 1, 50m));
        Sale("CASH", "", 0m, Day.AddDays(1).AddHours(12), Item("Mandu", 1, 30m));
    }

    [Fact]
    public void Sales_are_summed_by_day_by_payment_method_and_by_product()
    {
        SaveDaysSales();
        // Day + 2 as the end takes in the next day's sale as well.
        var (from, to) = (Day, Day.AddDays(2));

        var days = DatabaseService.GetSalesSummary(from, to);
        var methods = DatabaseService.GetPaymentMethodSales(from, to).ToDictionary(r => r.PaymentType);
        var products = DatabaseService.GetProductSales(from, to);

        // Days are listed newest first, with 2025-04-11 ahead of 2025-04-10.
        Assert.Equal(new[] { ("2025-04-11", 30m, 0m, 1), ("2025-04-10", 350m, 30m, 3) },
            days.Select(d => (d.Period, d.Sales, d.Tips, d.Transactions)));
        // Cash spans both days: 100 + 30 = 130, with tips of 10 over 2 transactions. The CREDIT
        // and DEBIT card types each get a label of their own.
        Assert.Equal((130m, 10m, 2), (methods["현금"].Sales, methods["현금"].Tips, methods["현금"].Transactions));
        Assert.Equal((200m, 20m), (methods["신용카드"].Sales, methods["신용카드"].Tips));
        Assert.Equal(50m, methods["직불카드"].Sales);
        // Soju sold 2 + 1 = 3 for 100 + 50 = 150. It leads the list even though Bulgogi sold 200
        // by value, so the product list is not ordered by sales amount.
        Assert.Equal(("Soju", 3, 150m), (products[0].ProductName, products[0].Quantity, products[0].Sales));
        Assert.Equal(3, products.Count);
    }

    [Fact]
    public void The_sales_of_a_day_are_listed_with_their_items_and_can_be_soft_deleted()
    {
        // Base amount is 2 × 230 + 150 = 610, and adding the 15 tip gives 625.
        long id = Sale("CARD", "CREDIT", 15m, Day.AddHours(20), Item("Bulgogi", 2, 230m), Item("Soju", 1, 150m));

        var row = Assert.Single(DatabaseService.GetSaleManagementRows(Day));
        Assert.Equal((id, "CARD", "CREDIT", 610m, 625m, "Ana"), (row.Id, row.PaymentMethod, row.CardType, row.BaseAmount, row.TotalPaid, row.PosUserName));
        var items = DatabaseService.GetSaleManagementItems(id);
        Assert.Equal(new[] { ("Bulgogi", 2, 460m), ("Soju", 1, 150m) }, items.Select(i => (i.ProductName, i.Quantity, i.LineTotal)));

        // After a soft delete the sale still appears in the day's list, but flagged, with who
        // deleted it and when.
        Assert.True(DatabaseService.SoftDeleteSale(id, "admin"));

        row = Assert.Single(DatabaseService.GetSaleManagementRows(Day));
        Assert.True(row.IsDeleted);
        Assert.Equal("admin", row.DeletedBy);
        Assert.NotNull(row.DeletedAt);
    }

    [Fact]
    public void A_soft_deleted_sale_leaves_every_summary_and_cannot_be_deleted_twice()
    {
        SaveDaysSales();
        // This 1000 cash sale on Day would push the day's total to 1350 if it still counted.
        long id = Sale("CASH", "", 0m, Day.AddHours(16), Item("Kimchi", 1, 1000m));

        DatabaseService.SoftDeleteSale(id, "admin");

        var (from, to) = (Day, Day.AddDays(1));
        // The window ends at Day + 1, which leaves out the next day's 30. The total stays at 350
        // without the deleted 1000.
        Assert.Equal(350m, Assert.Single(DatabaseService.GetSalesSummary(from, to)).Sales);
        Assert.Equal(100m, DatabaseService.GetPaymentMethodSales(from, to).Single(r => r.PaymentType == "현금").Sales);
        Assert.DoesNotContain(DatabaseService.GetProductSales(from, to), p => p.ProductName == "Kimchi");
        // A sale already soft-deleted returns false rather than being deleted again.
        Assert.False(DatabaseService.SoftDeleteSale(id, "otro"));
    }
}
