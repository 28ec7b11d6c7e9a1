namespace Core.Presentation.Spatial;

/// <summary>
/// Enumerates the platform families whose guidelines set a target floor.
/// </summary>
public enum TargetPlatform
{
    /// <summary>
    /// Tests expect a 44 floor here for Standard density with a coarse pointer.
    /// </summary>
    Apple,
    Android,
    Other
}
