namespace GlossaDesktop.Models;

/// <summary>
/// The version API's answer: the latest and minimum versions, the download address and notes.
/// </summary>
public class UpdateInfo
{
    public string Latest { get; set; } = string.Empty;
    public string Minimum { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
    public string ReleaseNotes { get; set; } = string.Empty;
}
