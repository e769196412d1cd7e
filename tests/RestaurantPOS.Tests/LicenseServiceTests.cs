/*
 * Writes a LicenseDocument as JSON to a temporary file, passes it to
 * LicenseService.TryInstallLicense and compares the result and the Spanish message it returns.
 * Every payload carries the same licence number, customer, PERMANENT type and date; only the
 * product and the equipment Id change between tests.
 */
using System.Text.Json;
using RestaurantPOS.Licensing;
using Xunit;

namespace RestaurantPOS.Tests;

// Only refusals are tested: a refused file is never copied anywhere, and no valid licence can be made here.
public class LicenseServiceTests : IDisposable
{
    private readonly string _file = Path.Combine(Path.GetTempPath(), $"pos-{Guid.NewGuid():N}.license");

    public void Dispose() => File.Delete(_file);

    private (bool Installed, string Message) Install(string product, string equipmentId)
    {
        var payload = new LicensePayload(1, product, "L-0001", equipmentId, "Casa Seúl", "caja@example.com", "PERMANENT",
            new DateTimeOffset(2025, 1, 1, 0, 0, 0, TimeSpan.Zero));
        File.WriteAllText(_file, JsonSerializer.Serialize(new LicenseDocument(payload, Convert.ToBase64String(new byte[384]))));
        bool installed = LicenseService.TryInstallLicense(_file, out string message);
        return (installed, message);
    }

    [Fact]
    public void A_licence_signed_for_another_machine_is_refused()
    {
        // The equipment mismatch is reported instead of the signature, so that check comes first.
        Assert.Equal((false, "La licencia pertenece a otro equipo."), Install("GP-PosPRO", "GP-0000000000000000"));
    }

    [Fact]
    public void A_licence_for_this_machine_without_the_vendors_signature_is_refused()
    {
        // A lower-cased Id is still accepted as this machine, so the comparison ignores case and
        // the signature check is reached.
        Assert.Equal((false, "La firma de la licencia no es válida."), Install("GP-PosPRO", LicenseService.EquipmentId.ToLowerInvariant()));
    }

    [Fact]
    public void A_file_that_is_not_a_gp_pospro_licence_is_refused()
    {
        // The product check is reported here and not the signature, so it comes before the
        // signature check.
        Assert.Equal((false, "La licencia no corresponde a GP-PosPRO."), Install("OtherPOS", LicenseService.EquipmentId));

        File.WriteAllText(_file, "not a licence");
        // Text that is not JSON is refused with a non-empty message, not an exception.
        Assert.False(LicenseService.TryInstallLicense(_file, out string message));
        Assert.NotEmpty(message);
    }
}
