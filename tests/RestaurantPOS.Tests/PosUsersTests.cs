/*
 * Checks POS users through DatabaseService: saving with a generated free PIN, authenticating by
 * PIN, deleting, and the checks SavePosUser applies to names and PINs. Each test runs on a fresh
 * database from DatabaseTest.
 */
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using Xunit;

namespace RestaurantPOS.Tests;

public class PosUsersTests : DatabaseTest
{
    [Fact]
    public void A_pos_user_is_saved_with_a_free_pin_authenticated_and_deleted()
    {
        string pin = DatabaseService.GenerateAvailablePosPin();
        // The name is saved trimmed: " Caja 1 " comes back as "Caja 1". SavePosUser returns the
        // new row's id.
        long id = DatabaseService.SavePosUser(new PosUser { Name = " Caja 1 ", Pin = pin });

        var user = DatabaseService.AuthenticatePosUser(pin);
        Assert.Equal((id, "Caja 1"), (user?.Id, user?.Name));
        Assert.Equal("Caja 1", Assert.Single(DatabaseService.LoadPosUsers()).Name);

        DatabaseService.DeletePosUser(id);
        Assert.Null(DatabaseService.AuthenticatePosUser(pin));
        Assert.Empty(DatabaseService.LoadPosUsers());
    }

    [Fact]
    public void A_pos_user_needs_a_name_and_a_four_digit_pin_that_no_one_else_has()
    {
        long id = DatabaseService.SavePosUser(new PosUser { Name = "Ana", Pin = "1234" });

        // In order, these are rejected: a blank name, a three-digit PIN, a PIN with a letter, a
        // PIN already held by another user, and a name matching an existing one when case is
        // ignored.
        Assert.Throws<InvalidOperationException>(() => DatabaseService.SavePosUser(new PosUser { Name = " ", Pin = "4321" }));
        Assert.Throws<InvalidOperationException>(() => DatabaseService.SavePosUser(new PosUser { Name = "Luis", Pin = "432" }));
        Assert.Throws<InvalidOperationException>(() => DatabaseService.SavePosUser(new PosUser { Name = "Luis", Pin = "43a1" }));
        Assert.Throws<InvalidOperationException>(() => DatabaseService.SavePosUser(new PosUser { Name = "Luis", Pin = "1234" }));
        Assert.Throws<InvalidOperationException>(() => DatabaseService.SavePosUser(new PosUser { Name = "ANA", Pin = "4321" }));
        // Saving with an existing Id updates that row. The user's own PIN does not count as a
        // clash, and the same id is returned.
        Assert.Equal(id, DatabaseService.SavePosUser(new PosUser { Id = id, Name = "Ana", Pin = "1234", IsActive = false }));
    }

    [Fact]
    public void An_inactive_user_or_a_blank_pin_does_not_authenticate()
    {
        DatabaseService.SavePosUser(new PosUser { Name = "Ana", Pin = "1234", IsActive = false });

        Assert.Null(DatabaseService.AuthenticatePosUser("1234"));
        // A blank PIN finds no user, just as an inactive user's PIN does not.
        Assert.Null(DatabaseService.AuthenticatePosUser("  "));
    }

    [Fact]
    public void A_generated_pin_is_never_one_already_in_use()
    {
        var free = new[] { "1000", "2500", "5000", "7777", "9999" };
        // The recursive query fills every PIN from 1000 to 9999 except the five in free. The test
        // therefore holds only while generated PINs stay within 1000–9999 and skip every taken
        // one.
        TestDatabase.Execute(@"WITH RECURSIVE n(p) AS (SELECT 1000 UNION ALL SELECT p + 1 FROM n WHERE p < 9999)
INSERT INTO PosUsers(Name, Pin) SELECT 'u' || p, CAST(p AS TEXT) FROM n WHERE p NOT IN (" + string.Join(",", free) + ");");

        Assert.Contains(DatabaseService.GenerateAvailablePosPin(), free);
    }
}
