using System;
using System.Diagnostics;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using GlossaDesktop.Models;
using GlossaDesktop.Security;

namespace GlossaDesktop.Services;

/// <summary>
/// Asks the version API for the latest and minimum versions and compares them with this build.
/// </summary>
public class UpdateService
{
    private static readonly HttpClient _httpClient = SecureHttpClientFactory.CreatePinnedClient();

    // Bu derlemenin sürümü (uygulamada 1.0.0 → 1.0.0.0)
    private static readonly Version CurrentVersion = typeof(UpdateService).Assembly.GetName().Version!;

    /// <summary>
    /// Returns null on any failure, so a missing server never blocks the start.
    /// </summary>
    public async Task<UpdateInfo?> CheckForUpdatesAsync()
    {
        try
        {
            using var request = SecureHttpClientFactory.CreateSignedRequest(HttpMethod.Get, "/api/v1/app/version?platform=WINDOWS");
            var response = await _httpClient.SendAsync(request);
            if (!response.IsSuccessStatusCode)
                return null;

            using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            var data = doc.RootElement.TryGetProperty("data", out var dataProp) ? dataProp : doc.RootElement;
            return data.Deserialize<UpdateInfo>(new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch
        {
            return null;
        }
    }

    public bool IsUpdateAvailable(UpdateInfo info) => Compare(info.Latest) > 0;

    public bool IsUpdateRequired(UpdateInfo info) => Compare(info.Minimum) > 0;

    /// <summary>
    /// Compares a version text with this build; missing parts count as 0, so 1.0.0 equals
    /// 1.0.0.0. An unreadable text counts as no newer version.
    /// </summary>
    private static int Compare(string version)
    {
        if (!Version.TryParse(version, out var v))
            return -1;
        var normalized = new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
        return normalized.CompareTo(CurrentVersion);
    }

    public void LaunchUpdateUrl(string url)
    {
        // UseShellExecute, adresi varsayılan tarayıcıda açar
        Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
    }
}
