/*
 * Holds one terms row, and it is also the base that SyncTerm extends with definitions and
 * examples. Only Id, Text and Lang default to empty strings; every grammatical and descriptive
 * column stays null when a source leaves it out.
 */
namespace GlossaDesktop.Models;

/// <summary>
/// A row of the terms table; every column is text as the schema holds it.
/// </summary>
public class Term
{
    public string Id { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    /// <summary>
    /// A short language code such as "EN" or "DE", matched by the search's language filter.
    /// </summary>
    public string Lang { get; set; } = string.Empty;
    public string? PartOfSpeech { get; set; }
    public string? Gender { get; set; }
    public string? Article { get; set; }
    public string? Plural { get; set; }
    public string? Genitive { get; set; }
    public string? Comparative { get; set; }
    public string? Superlative { get; set; }
    public string? PastTense { get; set; }
    public string? PastParticiple { get; set; }
    public string? PresentParticiple { get; set; }
    public string? Auxiliary { get; set; }
    public string? Pronunciation { get; set; }
    public string? Syllables { get; set; }
    public string? Level { get; set; }
    public string? Etymology { get; set; }
    public string? Source { get; set; }
    /// <summary>
    /// ISO 8601 text ending in Z, which the sync API compares and orders as plain ordinal text.
    /// </summary>
    public string? UpdatedAt { get; set; }
}
