namespace Core.Presentation.Spatial;

/// <summary>
/// Canonical local-storage values for the spacing preference UI.
///
/// The enum stays compact/standard/comfortable; preference and UI copy expose automatic selection
/// plus the same density names.
/// </summary>
public static class SpatialDensityPreference
{
    /// <summary>
    /// Automatic selection is stored as "system", not as "auto".
    /// </summary>
    public const string Auto = "system";
    public const string Compact = "compact";
    public const string Standard = "standard";
    public const string Comfortable = "comfortable";

    public const string Default = Auto;

    /// <summary>
    /// Input is trimmed and lowercased. Null, empty or unknown values, including "auto", become
    /// "system".
    /// </summary>
    public static string Normalize(string? value) =>
        value?.Trim().ToLowerInvariant() switch
        {
            Compact => Compact,
            Standard => Standard,
            Comfortable => Comfortable,
            _ => Auto
        };

    /// <summary>
    /// Maps removed four-preset values into the three-preset model.
    /// compact → compact, comfortable → standard, spacious → comfortable.
    /// </summary>
    public static string MigrateLegacyFourPreset(string? legacyValue) =>
        legacyValue?.Trim().ToLowerInvariant() switch
        {
            Compact => Compact,
            "comfortable" => Standard,
            "spacious" => Comfortable,
            _ => Auto
        };

    /// <summary>
    /// Automatic selection depends on the idiom: desktop resolves to Compact, anything else to
    /// Standard.
    /// </summary>
    public static SpatialDensity Resolve(string? storedValue, bool isDesktopIdiom)
        => Normalize(storedValue) switch
        {
            Compact => SpatialDensity.Compact,
            Standard => SpatialDensity.Standard,
            Comfortable => SpatialDensity.Comfortable,
            _ => isDesktopIdiom
                ? SpatialDensity.Compact
                : SpatialDensity.Standard
        };
}
