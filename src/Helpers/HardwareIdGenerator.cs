using System;
using System.Security.Cryptography;
using System.Text;

namespace GlossaDesktop.Helpers;

/// <summary>
/// Derives a stable device id from machine facts that Windows and Linux both give.
/// </summary>
public static class HardwareIdGenerator
{
    public static string GenerateDeviceId()
    {
        var facts = string.Join("|", Environment.MachineName, Environment.UserName,
            Environment.OSVersion.Platform, Environment.ProcessorCount);
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(facts)));
    }

    /// <summary>
    /// Aktivasyon penceresi için kısa biçim, ör. "1A2B-3C4D-5E6F-7A8B".
    /// </summary>
    public static string GetShortDeviceId()
    {
        var id = GenerateDeviceId();
        return string.Join("-", id[..4], id[4..8], id[8..12], id[12..16]);
    }
}
