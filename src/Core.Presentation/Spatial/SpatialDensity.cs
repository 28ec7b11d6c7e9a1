namespace Core.Presentation.Spatial;

/// <summary>
/// Enumerates independent spacing levels. Parsing and local-storage migration belong at the UI/storage boundary.
/// </summary>
public enum SpatialDensity
{
    /// <summary>
    /// Compact is value 0, so default(SpatialDensity) is Compact.
    /// </summary>
    Compact,
    Standard,
    Comfortable
}
