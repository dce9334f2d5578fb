using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace GlossaDesktop.Helpers;

/// <summary>
/// Keeps the licence as AES-encrypted JSON beside the database, keyed from the device id, so a
/// file copied to another machine cannot be read there.
/// </summary>
public static class SecureTokenStore
{
    private static string LicensePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Glossa", "Glossa", "license.dat");

    private static Aes CreateAes()
    {
        var aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(HardwareIdGenerator.GenerateDeviceId()));
        return aes;
    }

    public static void SaveLicenseData(LicenseData data)
    {
        using var aes = CreateAes();
        var iv = RandomNumberGenerator.GetBytes(16);
        var cipher = aes.EncryptCbc(JsonSerializer.SerializeToUtf8Bytes(data), iv);

        Directory.CreateDirectory(Path.GetDirectoryName(LicensePath)!);
        // IV dosyanın başında, şifreli metin arkasında
        File.WriteAllBytes(LicensePath, [.. iv, .. cipher]);
    }

    /// <summary>
    /// Returns null when the file is missing or cannot be read or decrypted.
    /// </summary>
    public static LicenseData? LoadLicenseData()
    {
        try
        {
            var bytes = File.ReadAllBytes(LicensePath);
            using var aes = CreateAes();
            var json = aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16));
            return JsonSerializer.Deserialize<LicenseData>(json);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// True only for a stored licence of this device with a sync token that has not expired.
    /// </summary>
    public static bool HasValidLicense()
    {
        var data = LoadLicenseData();
        return data != null
            && !string.IsNullOrEmpty(data.SyncToken)
            && data.DeviceId == HardwareIdGenerator.GenerateDeviceId()
            && (data.ExpiresAt == null || data.ExpiresAt.Value.ToUniversalTime() > DateTime.UtcNow);
    }
}
