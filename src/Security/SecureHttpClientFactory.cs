using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;

namespace GlossaDesktop.Security;

/// <summary>
/// Builds the pinned client and the signed requests from appsettings.json in the app's folder.
/// </summary>
public static class SecureHttpClientFactory
{
    private sealed record Settings(string ApiBaseUrl, string SigningKey, List<string> CertificatePins);

    private static readonly Settings _settings = JsonSerializer.Deserialize<Settings>(
        File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")))!;

    /// <summary>
    /// A TLS certificate is accepted only when the SHA-256 of its public key is pinned.
    /// </summary>
    public static HttpClient CreatePinnedClient()
    {
        var handler = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (_, cert, _, _) => IsPinned(cert, _settings.CertificatePins)
        };
        return new HttpClient(handler) { BaseAddress = new Uri(_settings.ApiBaseUrl) };
    }

    /// <summary>
    /// Pins are the Base64 SHA-256 of the certificate's SubjectPublicKeyInfo.
    /// </summary>
    internal static bool IsPinned(X509Certificate2? cert, IEnumerable<string> pins)
    {
        if (cert == null) return false;
        var pin = Convert.ToBase64String(SHA256.HashData(cert.PublicKey.ExportSubjectPublicKeyInfo()));
        return pins.Contains(pin);
    }

    /// <summary>
    /// İmza: HMAC-SHA256("METHOD\npath?query\ntimestamp\nbody"), X-Timestamp ve X-Signature başlıklarında.
    /// </summary>
    public static HttpRequestMessage CreateSignedRequest(HttpMethod method, string path, string? jsonBody = null)
    {
        var request = new HttpRequestMessage(method, path);
        if (jsonBody != null)
            request.Content = new StringContent(jsonBody, Encoding.UTF8, "application/json");

        var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        var payload = $"{method.Method}\n{path}\n{timestamp}\n{jsonBody}";
        var signature = HMACSHA256.HashData(Encoding.UTF8.GetBytes(_settings.SigningKey), Encoding.UTF8.GetBytes(payload));

        request.Headers.Add("X-Timestamp", timestamp);
        request.Headers.Add("X-Signature", Convert.ToHexString(signature));
        return request;
    }
}
