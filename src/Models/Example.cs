namespace GlossaDesktop.Models;

/// <summary>
/// A row of the examples table.
/// </summary>
public class Example
{
    public string Id { get; set; } = string.Empty;
    public string TermId { get; set; } = string.Empty;
    public string Sentence { get; set; } = string.Empty;
    public string? Translation { get; set; }
    public string? TranslationLang { get; set; }
    public string? Source { get; set; }
}
