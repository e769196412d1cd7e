/*
 * Checks business sessions: opening one, summing the payments and cash movements made since it
 * opened, and closing it against counted cash. The tests also check that only one session can be
 * open at a time. Pay() saves bare payments with no items, so only the amounts and methods feed
 * the summary.
 */
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using Xunit;

namespace RestaurantPOS.Tests;

public class SessionsTests : DatabaseTest
{
    private static void Pay(string method, string cardType, decimal amount, decimal tip, DateTime at) =>
        DatabaseService.SavePayment(new PaymentRecord
        {
            TableNumber = "3", OrderGroupName = "A", PaymentMethod = method, CardType = cardType,
            BaseAmount = amount, TipAmount = tip, TotalPaid = amount + tip, CreatedAt = at
        });

    [Fact]
    public void A_business_session_is_opened_summed_and_closed_with_its_cash_difference()
    {
        long id = DatabaseService.OpenBusinessSession(500m, "admin");
        Pay("CASH", "", 100m, 10m, DateTime.Now);
        Pay("CARD", "CREDIT", 200m, 30m, DateTime.Now);
        Pay("TRANSFER", "", 40m, 0m, DateTime.Now);

        var summary = DatabaseService.GetOpenBusinessSessionSummary()!;
        // Cash sales are 100 and credit 200. The transfer's 40 falls under OtherSales.
        Assert.Equal((id, 500m, 100m, 200m, 40m), (summary.SessionId, summary.OpeningCash, summary.CashSales, summary.CreditSales, summary.OtherSales));
        // Tips are split into cash (10) and card (30). TotalSales adds up the base amounts: 100 +
        // 200 + 40 = 340.
        Assert.Equal((10m, 30m, 340m, 3), (summary.CashTips, summary.CardTips, summary.TotalSales, summary.Transactions));
        // Expected cash is the opening cash plus cash sales plus cash tips: 500 + 100 + 10 = 610.
        // Card tips are left out.
        Assert.Equal(610m, summary.ExpectedCash);

        var closed = DatabaseService.CloseBusinessSession(600m, "gerente");

        // Difference is actual minus expected: 600 - 610 = -10.
        Assert.Equal(("CLOSED", 610m, 600m, -10m, "gerente"), (closed.Status, closed.ExpectedCash, closed.ActualCash, closed.Difference, closed.ClosedBy));
        Assert.NotNull(closed.ClosedAt);
        Assert.Null(DatabaseService.GetOpenBusinessSession());
    }

    [Fact]
    public void Only_one_session_can_be_open_and_only_an_open_one_can_be_closed()
    {
        // With no open session, closing throws. Once one is open, opening a second throws.
        Assert.Throws<InvalidOperationException>(() => DatabaseService.CloseBusinessSession(0m, "admin"));
        DatabaseService.OpenBusinessSession(100m, "admin");

        Assert.Throws<InvalidOperationException>(() => DatabaseService.OpenBusinessSession(100m, "admin"));
    }

    [Fact]
    public void Expected_cash_counts_cash_movements_since_opening_but_not_earlier_payments()
    {
        // This payment is dated a day before the session opens, so the summary leaves it out.
        Pay("CASH", "", 999m, 0m, DateTime.Now.AddDays(-1));
        DatabaseService.OpenBusinessSession(500m, "admin");
        DatabaseService.AddCashMovement("IN", 50m, "cambio", "admin");
        DatabaseService.AddCashMovement("OUT", 20m, "hielo", "admin");

        var summary = DatabaseService.GetOpenBusinessSessionSummary()!;

        Assert.Equal((0m, 0), (summary.CashSales, summary.Transactions));
        // 500 opening + 50 in - 20 out = 530. No cash sales count.
        Assert.Equal(530m, summary.ExpectedCash);
    }
}
