using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CommunityToolkit.Mvvm.Input;
using GlossaDesktop.Helpers;
using GlossaDesktop.Security;
using GlossaDesktop.ViewModels;

namespace GlossaDesktop.Tests;

public class LicenseTests
{
    [Fact]
    public void Start_OpensMainWindowOnlyForStoredUnexpiredLicenseOfThisDevice()
    {
        TestEnvironment.RemoveLicense();
        Assert.False(SecureTokenStore.HasValidLicense());

        // Written with the real device id and no expiry, so every condition in HasValidLicense
        // holds.
        TestEnvironment.SaveLicense();
        Assert.True(SecureTokenStore.HasValidLicense());

        // This expiry lies one day in the past, so the UTC comparison with now fails.
        TestEnvironment.SaveLicense(expiresAt: DateTime.UtcNow.AddDays(-1));
        Assert.False(SecureTokenStore.HasValidLicense());

        // The file decrypts on this machine, but its stored device id differs from
        // GenerateDeviceId.
        TestEnvironment.SaveLicense(deviceId: "ANOTHER-DEVICE");
        Assert.False(SecureTokenStore.HasValidLicense());

        // An unreadable file counts as no licence
        File.WriteAllBytes(TestEnvironment.LicenseFile, new byte[40]);
        // The file's first 16 bytes become the IV, which leaves 24 bytes of ciphertext. That is
        // not a whole number of 16-byte AES blocks, so decryption throws, and LoadLicenseData
        // catches the error and returns null.
        Assert.Null(SecureTokenStore.LoadLicenseData());
        Assert.False(SecureTokenStore.HasValidLicense());
    }

    [Fact]
    public async Task Activate_ShortKeyIsRejectedAndStandInRefusalIsShown()
    {
        TestEnvironment.StartApiStandIn();
        TestEnvironment.RemoveLicense();
        var vm = new ActivationViewModel();
        var activate = (IAsyncRelayCommand)vm.ActivateCommand;

        // Eleven characters counting the quotes, which is below the 16-character minimum named in
        // the message.
        vm.LicenseKey = "\"SHORT-KEY\"";
        await activate.ExecuteAsync(null);
        Assert.Contains("en az 16 karakter", vm.StatusMessage);

        vm.LicenseKey = "ABCD-EFGH-IJKL-MNOP";
        await activate.ExecuteAsync(null);
        // The stand-in's own refusal, not its signature error, so the request was signed right
        Assert.Equal("Lisans anahtarı geçersiz veya bu cihazda etkinleştirilemez.", vm.StatusMessage);
        Assert.False(vm.IsActivated);
        Assert.False(vm.IsActivating);
        // A refused activation leaves no licence file behind.
        Assert.Null(SecureTokenStore.LoadLicenseData());
    }

    [Fact]
    public void PinnedClient_AcceptsOnlyCertificatesWhosePublicKeyIsPinned()
    {
        using var pinned = CreateCertificate();
        using var other = CreateCertificate();
        // The pin is built exactly as IsPinned builds it: Base64 of the SHA-256 of
        // SubjectPublicKeyInfo.
        var pins = new[] { Convert.ToBase64String(SHA256.HashData(pinned.PublicKey.ExportSubjectPublicKeyInfo())) };

        Assert.True(SecureHttpClientFactory.IsPinned(pinned, pins));
        Assert.False(SecureHttpClientFactory.IsPinned(other, pins));
        Assert.False(SecureHttpClientFactory.IsPinned(null, pins));
    }

    private static X509Certificate2 CreateCertificate()
    {
        // Each call makes a new key pair, so the two certificates have different public keys even
        // though their subjects match.
        using var key = ECDsa.Create();
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256);
        return request.CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));
    }
}
