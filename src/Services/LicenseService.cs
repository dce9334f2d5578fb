/*
 * Talks to the license server. Activation sends the trimmed key and a device id as a signed POST,
 * reads the reply, and stores the returned token and license details. Term sync then loads that
 * stored token and sends it as a Bearer credential on a signed GET. Both methods accept a reply
 * either wrapped in a top-level data object or sent as a bare object. Every request uses one
 * shared static HttpClient from SecureHttpClientFactory. Activation turns every exception into a
 * (false, message) pair, while sync returns null when a request or parse fails.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using GlossaDesktop.Helpers;
using GlossaDesktop.Models;
using GlossaDesktop.Security;

namespace GlossaDesktop.Services;

public class LicenseService
{
    // Sertifika pinned client — MITM korumalı
    private static readonly HttpClient _httpClient = SecureHttpClientFactory.CreatePinnedClient();

    /// <summary>
    /// Returns (true, greeting) only when the reply reports success and also carries a non-empty
    /// token, and in that case the license record is saved before returning. Each field is looked
    /// up first in the data object and then at the root, so both reply shapes work.
    /// </summary>
    public static async Task<(bool success, string message)> ActivateLicenseAsync(string licenseKey)
    {
        try
        {
            // Cihaz benzersiz tanımlayıcısı — License + HardwareId ile cihaz eşleştirmesi
            var deviceId = HardwareIdGenerator.GenerateDeviceId();
            // The key is trimmed here and again for LicenseKey below, so the stored key is the
            // same as the one sent.
            var payload = new { licenseKey = licenseKey.Trim(), hardwareId = deviceId };
            var jsonPayload = JsonSerializer.Serialize(payload);
            
            using var request = SecureHttpClientFactory.CreateSignedRequest(HttpMethod.Post, "/api/v1/license/verify", jsonPayload);

            var response = await _httpClient.SendAsync(request);
            var responseContent = await response.Content.ReadAsStringAsync();

            // An empty body is rejected before parsing, because JsonDocument.Parse throws on empty
            // input.
            if (string.IsNullOrWhiteSpace(responseContent))
                return (false, "Sunucudan boş yanıt alındı.");

            // API'nin standart {data: {...}} wrapper formatını veya direkt objeyi destekle
            using var doc = JsonDocument.Parse(responseContent);
            var rootElement = doc.RootElement;
            var dataElement = rootElement;
            
            // Example: for {"data":{"success":true}}, success is read from data. For
            // {"success":true}, dataElement stays the root, so both lookups check the same object.
            if (rootElement.TryGetProperty("data", out var dataProp) && dataProp.ValueKind == JsonValueKind.Object)
            {
                dataElement = dataProp;
            }
            
            var isSuccess = false;
            if (dataElement.TryGetProperty("success", out var successProp))
            {
                // GetBoolean throws if success is not a JSON boolean, and the general catch below
                // reports that as an unexpected error.
                isSuccess = successProp.GetBoolean();
            }
            else if (rootElement.TryGetProperty("success", out var rootProp))
            {
                isSuccess = rootProp.GetBoolean();
            }

            var message = "Lisans doğrulama başarısız.";
            if (dataElement.TryGetProperty("message", out var msgProp))
            {
                message = msgProp.GetString() ?? message;
            }
            else if (rootElement.TryGetProperty("message", out var rootMsg))
            {
                message = rootMsg.GetString() ?? message;
            }

            // When success is false or missing, the server's message is returned, or the default
            // text if the server gave none.
            if (!isSuccess)
            {
                return (false, message);
            }

            // verify-license data içerisinde token dönüyorsa onu alacağız
            var token = string.Empty;
            if (dataElement.TryGetProperty("token", out var tokenProp))
            {
                token = tokenProp.GetString() ?? string.Empty;
            }
            else if (rootElement.TryGetProperty("token", out var rootToken))
            {
                token = rootToken.GetString() ?? string.Empty;
            }
            
            // VerifyLicense yanıt formatı:
            //  { success, data: { license: { id, status, expiresAt, user: { id, username } } } }
            //  expiresAt   → ISO 8601 string, license altında
            var username  = string.Empty;
            var userId    = string.Empty;
            DateTime? expiresAt = null;

            // license objesini tespit et
            JsonElement licenseElement = default;
            // A default JsonElement has ValueKind Undefined, so when no license object is found
            // the Object check below skips all parsing and expiry and user stay empty.
            if (dataElement.TryGetProperty("license", out var licProp))
                licenseElement = licProp;
            else if (rootElement.TryGetProperty("license", out var rootLic))
                licenseElement = rootLic;

            if (licenseElement.ValueKind == JsonValueKind.Object)
            {
                // expiresAt ISO 8601 string → DateTime
                if (licenseElement.TryGetProperty("expiresAt", out var expProp) &&
                    expProp.ValueKind == JsonValueKind.String &&
                    DateTime.TryParse(expProp.GetString(), out var parsedExp))
                {
                    // A missing, non-string or unparseable expiresAt leaves ExpiresAt null and
                    // does not fail activation.
                    expiresAt = parsedExp;
                }

                // user bilgisi license içinde (user.id ve user.username)
                if (licenseElement.TryGetProperty("user", out var userProp) &&
                    userProp.ValueKind == JsonValueKind.Object)
                {
                    if (userProp.TryGetProperty("id", out var uidProp))
                        userId = uidProp.GetString() ?? string.Empty;
                    if (userProp.TryGetProperty("username", out var uProp))
                        username = uProp.GetString() ?? string.Empty;
                }
            }

            // This is checked after parsing but before saving, so a success reply without a token
            // counts as a failure and nothing is stored.
            if (string.IsNullOrEmpty(token))
            {
                return (false, "Geçerli bir lisans token'ı alınamadı.");
            }

            var licenseData = new LicenseData
            {
                LicenseKey = licenseKey.Trim(),
                SyncToken = token,
                DeviceId = deviceId,
                UserId = userId,
                Username = username,
                ExpiresAt = expiresAt,
                ActivatedAt = DateTime.UtcNow
            };

            // SyncTermsAsync later loads this saved record to get its Bearer token.
            SecureTokenStore.SaveLicenseData(licenseData);

            var displayName = string.IsNullOrEmpty(username) ? "Kullanıcı" : username;
            return (true, $"Hoş geldiniz, {displayName}! Lisans başarıyla etkinleştirildi.");
        }
        catch (HttpRequestException ex)
        {
            return (false, $"Bağlantı hatası: {ex.Message}\nİnternet bağlantınızı kontrol edin.");
        }
        catch (TaskCanceledException)
        {
            // HttpClient reports a request timeout as TaskCanceledException.
            return (false, "Bağlantı zaman aşımına uğradı. Lütfen tekrar deneyin.");
        }
        catch (Exception ex)
        {
            return (false, $"Beklenmeyen hata: {ex.Message}");
        }
    }

    /// <summary>
    /// Fetches one page of terms. It returns null when no license or token is stored, when the
    /// status is not a success, or when the request or parsing throws. Callers raise offset page by
    /// page until HasMore is false.
    /// </summary>
    public static async Task<SyncResponse?> SyncTermsAsync(string? lastSyncDate = null, int limit = 500, int offset = 0)
    {
        var license = SecureTokenStore.LoadLicenseData();
        if (license == null || string.IsNullOrEmpty(license.SyncToken))
            return null;

        try
        {
            // A null lastSyncDate becomes an empty value in the query, for example
            // lastSyncDate=&limit=500&offset=0.
            var query = $"/api/v1/sync/terms?lastSyncDate={lastSyncDate}&limit={limit}&offset={offset}&platform=WINDOWS";
            
            using var request = SecureHttpClientFactory.CreateSignedRequest(HttpMethod.Get, query);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", license.SyncToken);
            
            var response = await _httpClient.SendAsync(request);

            if (!response.IsSuccessStatusCode)
                return null;

            var responseContent = await response.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(responseContent);
            var rootElement = doc.RootElement;
            
            var dataElement = rootElement;
            if (rootElement.TryGetProperty("data", out var dataProp) && dataProp.ValueKind == JsonValueKind.Object)
            {
                dataElement = dataProp;
            }

            // Case-insensitive matching lets camelCase JSON fill the PascalCase properties of
            // SyncResponse.
            return JsonSerializer.Deserialize<SyncResponse>(dataElement.GetRawText(),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch
        {
            return null;
        }
    }
}
