/*
 * Decides whether the point-of-sale program may run on this machine, either through a signed
 * permanent license bound to a hardware-derived equipment id or through a 24-hour trial. Check
 * first looks for an installed license file and verifies it. Failing that, it loads trial state,
 * flags tampering, advances LastSeen and computes the remaining time. Save writes the same
 * DPAPI-protected trial bytes to a file and a registry value, and Load reads back whichever of the
 * two decode. TryInstallLicense runs the same validation on a candidate file before copying it
 * into place.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Management;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace RestaurantPOS.Licensing
{
    /// <summary>
    /// Result of Check: Remaining is TimeSpan.MaxValue for a permanent license and zero once the
    /// trial has ended, and the trial dates stay null only in the licensed case.
    /// </summary>
    public sealed record LicenseStatus(
        bool    Licensed,
        bool    Expired,
        string  EquipmentId,
        TimeSpan Remaining,
        string  Message,
        DateTimeOffset? TrialStarted = null,
        DateTimeOffset? TrialEnds    = null
    );

    /// <summary>
    /// The signature covers the bytes JsonSerializer produces for this record, so adding, renaming
    /// or reordering properties changes what is verified.
    /// </summary>
    public sealed record LicensePayload(
        int    Version,
        string Product,
        string LicenseId,
        string EquipmentId,
        string Customer,
        string Email,
        string LicenseType,
        DateTimeOffset IssuedUtc);

    public sealed record LicenseDocument(
        LicensePayload Payload,
        string Signature);

    public static class LicenseService
    {
        /// <summary>
        /// Passed to both Protect and Unprotect; if it changed, stored trial data would no longer
        /// decode, Load would return null and Check would start a fresh trial.
        /// </summary>
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("GP-PosPRO-v1");

        private static readonly string Dir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "GP-PosPRO");

        private static readonly string FileState   = Path.Combine(Dir, "trial.dat");
        private static readonly string LicenseFile = Path.Combine(Dir, "license.dat");

        private const int TrialHours = 24;

        private const string Reg = @"SOFTWARE\GP-PosPRO";

        private const string PublicKeyPem = """
-----BEGIN PUBLIC KEY-----
MIIBojANBgkqhkiG9w0BAQEFAAOCAY8AMIIBigKCAYEApAWMD0KIzwy7kfBfneCa
D4TxCXZO5li0189z+zv92MtE3OjpfjZeHPN6VVnhLviyi+tNWYHXzvWQg2cp3FUx
DS1Qwoz7GyG0rExDu1akSRpokFvuodjhR49wwCuowKZTvLV5nyl8YsGGaG0GJVhu
ctxaPd2n4XSCzHwnXiD9PVoJ7SXk+64rY3qbGgnB2qv3ZHvY9Ru9/qy9lL3ARg1O
ceQhjy9YVYNsHUlm27Mp/gMGk9Wfb2Pt6XxpGzHrNXk/5C9SAvVzw1KZ4C5mU84H
IBucfZ75Y31idjD/i3Qr/lmWTAhJOF/r6Wv/GTdHnZ8PZQJXLY5Yt8uq57DRnrCL
bGkFGEeJMp/hl6/ZnLl8cEb2lj/yEJ51xsnfr1qozJUUBIdsaRwQZMPr1jY/dYNt
ZIvTrQrzQ8EkrhPWD4A6uFUaF4F4IucONZ8f9LEhWSC0KDBzF6mR0yKLD5BPYDLy
iyF42W8grGRAl+TlQ+DPW2tkCwD18r0PYmBXhG71uhjHAgMBAAE=
-----END PUBLIC KEY-----
""";

        /// <summary>
        /// Recomputed on every access, registry and WMI queries included; Check and ValidateLicense
        /// read it several times per call.
        /// </summary>
        public static string EquipmentId => BuildId();

        public static bool TryInstallLicense(string sourcePath, out string message)
        {
            try
            {
                // The original text is kept so that exactly this file is written to disk once it
                // validates.
                var json = File.ReadAllText(sourcePath, Encoding.UTF8);

                var doc = JsonSerializer.Deserialize<LicenseDocument>(json)
                    ?? throw new InvalidOperationException("Archivo de licencia inválido.");

                // ValidateLicense sets the failure message; a missing file or bad JSON throws
                // instead, and the catch reports the exception's message.
                if (!ValidateLicense(doc, out message))
                    return false;

                Directory.CreateDirectory(Dir);

                // Replaces any previously installed license.
                File.WriteAllText(LicenseFile, json, Encoding.UTF8);

                message = "Licencia activada correctamente.";
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Any read, parse or validation failure gives false, which sends Check down the trial
        /// path.
        /// </summary>
        private static bool TryGetValidInstalledLicense(out LicenseDocument? doc)
        {
            doc = null;

            try
            {
                if (!File.Exists(LicenseFile))
                    return false;

                doc = JsonSerializer.Deserialize<LicenseDocument>(
                    File.ReadAllText(LicenseFile, Encoding.UTF8));

                return doc != null && ValidateLicense(doc, out _);
            }
            catch
            {
                return false;
            }
        }

        private static bool ValidateLicense(LicenseDocument doc, out string message)
        {
            message = "";

            if (doc.Payload == null)
            {
                message = "La licencia no contiene datos válidos.";
                return false;
            }

            if (!string.Equals(doc.Payload.Product, "GP-PosPRO", StringComparison.Ordinal))
            {
                message = "La licencia no corresponde a GP-PosPRO.";
                return false;
            }

            // The payload id is trimmed and compared ignoring case; a null payload id never
            // matches because BuildId always returns a "GP-" string.
            if (!string.Equals(
                    doc.Payload.EquipmentId?.Trim(),
                    EquipmentId,
                    StringComparison.OrdinalIgnoreCase))
            {
                message = "La licencia pertenece a otro equipo.";
                return false;
            }

            try
            {
                // The payload is re-serialized rather than taken from the file text, so the
                // signature must match these re-serialized bytes, not the text as stored.
                var payloadBytes = JsonSerializer.SerializeToUtf8Bytes(doc.Payload);

                // A null or malformed Base64 signature throws here and is reported by the catch as
                // "could not verify".
                var signature = Convert.FromBase64String(doc.Signature);

                using var rsa = RSA.Create();

                rsa.ImportFromPem(PublicKeyPem.AsSpan());

                // RSA with SHA-256 and PKCS#1 v1.5 padding, checked against the embedded public
                // key.
                bool ok = rsa.VerifyData(
                    payloadBytes,
                    signature,
                    HashAlgorithmName.SHA256,
                    RSASignaturePadding.Pkcs1);

                if (!ok)
                {
                    message = "La firma de la licencia no es válida.";
                    return false;
                }

                return true;
            }
            catch
            {
                message = "No se pudo verificar la licencia.";
                return false;
            }
        }

        public static LicenseStatus Check()
        {
            // The folder must exist before Save writes the trial file on the first run.
            Directory.CreateDirectory(Dir);

            // =====================================================
            // 1. LICENCIA INSTALADA
            // =====================================================
            if (TryGetValidInstalledLicense(out var installed) && installed != null)
            {
                return new LicenseStatus(
                    Licensed: true,
                    Expired: false,
                    EquipmentId: EquipmentId,
                    Remaining: TimeSpan.MaxValue,
                    Message: "Licencia permanente activa."
                );
            }

            // =====================================================
            // 2. PRUEBA
            // =====================================================
            var st = Load();
            var now = DateTimeOffset.UtcNow;

            // First run with no readable state in either store: the trial starts now and is saved
            // to both stores.
            if (st == null)
            {
                st = new Trial(
                    Start: now,
                    LastSeen: now,
                    Tamper: false,
                    EquipmentId: EquipmentId);

                Save(st);
            }

            // Example: LastSeen 10:00 and now 09:54 sets Tamper, because 09:54 is earlier than
            // 09:55; now 09:57 passes. Save and Load's OR keep Tamper set from then on.
            if (st.EquipmentId != EquipmentId ||
                now < st.LastSeen.AddMinutes(-5))
            {
                st = st with { Tamper = true };
                Save(st);
            }

            // LastSeen only moves forward, so a small clock step back within the five minutes
            // leaves it unchanged.
            if (now > st.LastSeen)
            {
                st = st with { LastSeen = now };
                Save(st);
            }

            // Example: Start 08:00 and now 20:30 gives 11.5 hours remaining.
            var remaining =
                st.Start.AddHours(TrialHours) - now;

            // A tampered trial is reported as expired whatever time remains.
            if (st.Tamper || remaining <= TimeSpan.Zero)
            {
                return new LicenseStatus(
                    Licensed: false,
                    Expired: true,
                    EquipmentId: EquipmentId,
                    Remaining: TimeSpan.Zero,
                    Message: "El periodo de prueba de 24 horas ha finalizado.",
                    TrialStarted: st.Start,
                    TrialEnds: st.Start.AddHours(TrialHours));
            }

            // Hours are rounded up, so 11.5 remaining hours show as "12 h".
            return new LicenseStatus(
                Licensed: false,
                Expired: false,
                EquipmentId: EquipmentId,
                Remaining: remaining,
                Message: $"Prueba: {Math.Ceiling(remaining.TotalHours)} h restantes",
                TrialStarted: st.Start,
                TrialEnds: st.Start.AddHours(TrialHours));
        }

        /// <summary>
        /// Returns null only when neither store yields state; read, decryption and parse errors in
        /// each store are swallowed.
        /// </summary>
        private static Trial? Load()
        {
            Trial? fileState = null;
            Trial? regState  = null;

            // 1) PROGRAMDATA
            try
            {
                fileState = Decode(File.ReadAllBytes(FileState));
            }
            catch { }

            // 2) REGISTRO
            try
            {
                using var k = Registry.LocalMachine.OpenSubKey(Reg);

                var raw = k?.GetValue("Trial")?.ToString();

                if (!string.IsNullOrWhiteSpace(raw))
                {
                    // The registry value is the Base64 form of the same protected bytes that Save
                    // writes to the file.
                    regState = Decode(Convert.FromBase64String(raw));
                }
            }
            catch { }

            // 3) SI FALTA UNA FUENTE, USAR LA OTRA
            if (fileState == null)
                return regState;

            // When both stores decode, the merge keeps the earlier Start, the later LastSeen and a
            // Tamper set in either store, so the trial counts from the older start. EquipmentId
            // comes from the file.
            if (regState == null)
                return fileState;

            // 4) COMBINAR AMBAS FUENTES
            return new Trial(
                Start: fileState.Start < regState.Start
                    ? fileState.Start
                    : regState.Start,

                LastSeen: fileState.LastSeen > regState.LastSeen
                    ? fileState.LastSeen
                    : regState.LastSeen,

                Tamper: fileState.Tamper || regState.Tamper,

                EquipmentId: fileState.EquipmentId
            );
        }
        /// <summary>
        /// A failure writing the file propagates to the caller, while registry errors are ignored
        /// so that saving to the file alone still completes.
        /// </summary>
        private static void Save(Trial st)
        {
            // LocalMachine scope lets any account on this machine decrypt the data; bytes copied
            // from another machine will not decrypt here.
            var bytes = ProtectedData.Protect(
                Encoding.UTF8.GetBytes(
                    JsonSerializer.Serialize(st)),
                Entropy,
                DataProtectionScope.LocalMachine);

            Directory.CreateDirectory(Dir);

            File.WriteAllBytes(FileState, bytes);

            try
            {
                using var k =
                    Registry.LocalMachine.CreateSubKey(Reg, true);

                k?.SetValue("Trial", Convert.ToBase64String(bytes));
            }
            catch { }
        }

        private static Trial Decode(byte[] x)
        {
            return JsonSerializer.Deserialize<Trial>(
                ProtectedData.Unprotect(
                    x,
                    Entropy,
                    DataProtectionScope.LocalMachine))!;
        }

        /// <summary>
        /// Joins MachineGuid and the first WMI product UUID with '|', falls back to the machine
        /// name only when the result is blank, and hashes it. If only one source answers, raw is
        /// just that value with a leading or trailing '|'.
        /// </summary>
        private static string BuildId()
        {
            string raw = "";

            // Identificador principal fijo del sistema
            try
            {
                using var k =
                    Registry.LocalMachine.OpenSubKey(
                        @"SOFTWARE\Microsoft\Cryptography");

                raw += k?.GetValue("MachineGuid")?.ToString();
            }
            catch { }

            // UUID respaldo
            try
            {
                using var s = new ManagementObjectSearcher(
                    "SELECT UUID FROM Win32_ComputerSystemProduct");

                foreach (ManagementObject o in s.Get())
                {
                    raw += "|" + o["UUID"]?.ToString();
                    // Only the first returned object is used.
                    break;
                }
            }
            catch { }

            if (string.IsNullOrWhiteSpace(raw))
                raw = Environment.MachineName;

            // Hash único del equipo
            var hash = SHA256.HashData(
                Encoding.UTF8.GetBytes(raw));

            // Keeps 16 uppercase hex characters, the first 8 bytes of the hash, giving a
            // 19-character id such as "GP-" followed by 16 hex digits.
            return "GP-" + Convert.ToHexString(hash)[..16];
        }

        // Estado interno de período de prueba.
        // Es distinto de LicensePayload porque no representa una
        // licencia permanente firmada por el vendedor.
        private sealed record Trial(
            DateTimeOffset Start,
            DateTimeOffset LastSeen,
            bool Tamper,
            string EquipmentId   // vinculado a un equipo concreto
        );
    }
}
