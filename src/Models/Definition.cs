/*
 * Holds one definitions row; the key and meaning columns default to empty strings, not null, and
 * every descriptive column may be null.
 */
namespace GlossaDesktop.Models;

/// <summary>
/// A row of the definitions table.
/// </summary>
public class Definition
{
    public string Id { get; set; } = string.Empty;
    /// <summary>
    /// Holds the owning Term's Id, the key by which a term's definitions are read back.
    /// </summary>
    public string TermId { get; set; } = string.Empty;
    public string Meaning { get; set; } = string.Empty;
    public string? Context { get; set; }
    public string? Domain { get; set; }
    public string? Language { get; set; }
    public string? UsageNote { get; set; }
    public string? SourceCitation { get; set; }
}
