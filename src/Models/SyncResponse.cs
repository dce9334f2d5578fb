using System.Collections.Generic;

namespace GlossaDesktop.Models;

/// <summary>
/// One page of the sync API.
/// </summary>
public class SyncResponse
{
    public List<SyncTerm> Terms { get; set; } = new();
    public int TotalCount { get; set; }
    public bool HasMore { get; set; }
}
