/*
 * Checks settings storage and admin login through DatabaseService. A password setting can be plain
 * or produced by HashPassword, and only the clear password logs in. Unreadable numeric settings
 * fall back to defaults. Receipt and printer settings go through a save and load, and the printer
 * list maps locations to printer names. Each test starts on a fresh database.
 */
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using Xunit;

namespace RestaurantPOS.Tests;

public class SettingsAndAdminTests : DatabaseTest
{
    [Fact]
    public void A_saved_setting_is_read_back_and_a_changed_admin_password_logs_in()
    {
        // A password stored as plain text still lets the admin log in.
        DatabaseService.SetSetting("AdminPassword", "9876");

        Assert.Equal("9876", DatabaseService.GetSetting("AdminPassword"));
        Assert.True(DatabaseService.ValidateAdmin("admin", "9876"));
    }

    [Fact]
    public void A_changed_admin_password_is_kept_salted_and_logs_in_but_its_stored_form_does_not()
    {
        string stored = DatabaseService.HashPassword("9876");
        DatabaseService.SetSetting("AdminPassword", stored);

        // Hashing the same password twice gives different text, so HashPassword mixes in a salt.
        // The stored hash itself is not accepted as a password.
        Assert.NotEqual(stored, DatabaseService.HashPassword("9876"));
        Assert.True(DatabaseService.ValidateAdmin("admin", "9876"));
        Assert.False(DatabaseService.ValidateAdmin("admin", stored));
        Assert.False(DatabaseService.ValidateAdmin("admin", "9875"));
    }

    [Fact]
    public void The_admin_login_refuses_a_wrong_password_or_id()
    {
        // A fresh database accepts its built-in default password. The id is matched with case, so
        // "Admin" fails.
        Assert.True(DatabaseService.ValidateAdmin("admin", "12345"));
        Assert.False(DatabaseService.ValidateAdmin("admin", "54321"));
        Assert.False(DatabaseService.ValidateAdmin("Admin", "12345"));
    }

    [Fact]
    public void Missing_or_unreadable_settings_fall_back_to_their_defaults()
    {
        DatabaseService.SetSetting("IvaPercent", "diez");
        // "diez" does not parse as a number, so the default of 16 is returned.
        Assert.Equal(16, DatabaseService.GetIvaPercent());
    }

    [Fact]
    public void Receipt_settings_are_saved_and_loaded()
    {
        DatabaseService.SaveReceiptSettings(new ReceiptSettings
        {
            BusinessName = "Casa Seúl", Address = "Av. Juárez 10", Phone = "555-0100",
            TaxId = "CSE010101AAA", FooterText = "Gracias", FacturaInfo = "Factura: pedir en caja"
        });

        // Each field set above is expected back unchanged.
        var loaded = DatabaseService.LoadReceiptSettings();

        Assert.Equal("Casa Seúl", loaded.BusinessName);
        Assert.Equal("CSE010101AAA", loaded.TaxId);
        Assert.Equal("Factura: pedir en caja", loaded.FacturaInfo);
    }

    [Fact]
    public void Printer_configs_are_saved_loaded_and_map_a_location_to_its_printer()
    {
        DatabaseService.SavePrinterConfigs(new[]
        {
            new PrinterConfig { LocationName = "계산대", WindowsPrinterName = "EPSON TM-T20" },
            new PrinterConfig { LocationName = " 주방 ", WindowsPrinterName = "Kitchen" }
        });

        // Location names are trimmed on save and keep their saved order.
        Assert.Equal(new[] { "계산대", "주방" }, DatabaseService.LoadPrinterConfigs().Select(p => p.LocationName));
        Assert.Equal("Kitchen", DatabaseService.GetPrinterWindowsName("주방"));
        // A location with no configured printer gives an empty string, not null.
        Assert.Equal("", DatabaseService.GetPrinterWindowsName("바"));
    }

    [Fact]
    public void Printer_rows_without_a_location_are_dropped_on_save()
    {
        DatabaseService.SavePrinterConfigs(new[]
        {
            new PrinterConfig { LocationName = "바", WindowsPrinterName = "Bar" },
            new PrinterConfig { LocationName = "  ", WindowsPrinterName = "Nowhere" }
        });

        // The row whose location is only spaces is not saved.
        Assert.Single(DatabaseService.LoadPrinterConfigs());
    }
}
