namespace Core.Presentation.Spatial;

/// <summary>
/// Enumerates the primary pointer precision that sizes interactive targets.
/// </summary>
public enum PointerPosture
{
    Fine,
    /// <summary>
    /// Tests expect 48 here versus 44 for Fine, at Comfortable density.
    /// </summary>
    Coarse
}
