using System.Collections.Generic;

namespace GlossaDesktop.Models;

/// <summary>
/// A term as the sync API sends it, with its definitions and examples.
/// </summary>
public class SyncTerm : Term
{
    public List<Definition> Definitions { get; set; } = new();
    public List<Example> Examples { get; set; } = new();
}
