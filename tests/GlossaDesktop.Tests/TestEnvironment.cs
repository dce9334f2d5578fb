using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Dapper;
using GlossaDesktop.Data;
using GlossaDesktop.Helpers;
using Microsoft.Data.Sqlite;

// The database and the licence file are one per data folder, so tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GlossaDesktop.Tests;

/// <summary>
/// Points the per-user data folder at a fresh temporary folder and starts the API stand-in.
/// </summary>
internal static class TestEnvironment
{
    private static readonly string AppDataDir = Path.Combine(Path.GetTempPath(), "glossa-tests-" + Guid.NewGuid().ToString("N"));
    private static string GlossaDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Glossa", "Glossa");

    // GetFolderPath answers "" for a folder that does not exist, so it is made first
    [ModuleInitializer]
    internal static void UseTemporaryDataFolder()
    {
        Directory.CreateDirectory(AppDataDir);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", AppDataDir);
    }

    private static readonly Lazy<bool> StandIn = new(() =>
    {
        // Runs stubs/ApiServer in this process, on the address of src/appsettings.json
        var entry = Assembly.Load("ApiServer").EntryPoint!;
        _ = Task.Run(() => entry.Invoke(null, [Array.Empty<string>()]));

        var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")));
        var api = new Uri(settings.RootElement.GetProperty("ApiBaseUrl").GetString()!);
        for (var i = 0; i < 150; i++)
        {
            try { using var client = new TcpClient(api.Host, api.Port); return true; }
            catch (SocketException) { Thread.Sleep(200); }
        }
        throw new InvalidOperationException("API stand-in did not start");
    });

    public static void StartApiStandIn() => _ = StandIn.Value;

    public static void SaveLicense(DateTime? expiresAt = null, string? deviceId = null) =>
        SecureTokenStore.SaveLicenseData(new LicenseData
        {
            LicenseKey = "TEST-LICENSE-KEY-0001",
            SyncToken = "test-sync-token",
            DeviceId = deviceId ?? HardwareIdGenerator.GenerateDeviceId(),
            ExpiresAt = expiresAt
        });

    public static string LicenseFile => Path.Combine(GlossaDir, "license.dat");

    public static void RemoveLicense()
    {
        if (File.Exists(LicenseFile)) File.Delete(LicenseFile);
    }

    public static string DatabaseFile => Path.Combine(GlossaDir, "glossa_dictionary.db");

    public static void EmptyDatabase()
    {
        using (new GlossaDbContext()) { } // creates the schema
        using var connection = new SqliteConnection($"Data Source={DatabaseFile}");
        connection.Open();
        connection.Execute("DELETE FROM examples; DELETE FROM definitions; DELETE FROM terms;");
    }
}
