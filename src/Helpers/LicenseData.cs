/*
 * Holds one activated license: key, sync token, optional expiry, device, user and activation time.
 */
using System;
using System.Security.Cryptography;
using System.Text.Json;

namespace GlossaDesktop.Helpers
{
    public class LicenseData
    {
        public string LicenseKey { get; set; } = string.Empty;
        public string SyncToken { get; set; } = string.Empty;
        public DateTime? ExpiresAt { get; set; }
        public string DeviceId { get; set; } = string.Empty;
        public string UserId { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to the UTC time the object is created.
        /// </summary>
        public DateTime ActivatedAt { get; set; } = DateTime.UtcNow;
    }
}
