/*
 * Theme design tokens are held as plain data. CoreThemeBundle groups one instance of each token
 * class with a map from semantic key to value. The token classes have init-only members that
 * default to empty strings or new collections, so an unset member reads as empty rather than null.
 * ThemeOverrideFile uses nullable members instead.
 */
namespace Core.Presentation.Theme;


/// <summary>
/// As a positional record, equality compares each component, but the Dictionary in Semantic is
/// compared by reference, not by its entries.
/// </summary>
public sealed record CoreThemeBundle(
    ColorTokens Colors,
    TypographyTokens Typography,
    SpacingTokens Spacing,
    ElevationTokens Elevation,
    RadiusTokens Radius,
    LayoutTokens Layout,
    Dictionary<string, string> Semantic);

public sealed class ColorTokens
{
}

public sealed class RadiusTokens
{
    public string Pill { get; init; } = string.Empty;
}

public sealed class LayoutTokens
{
}

public sealed class ElevationColorTokens
{
    public string ShadowLight { get; init; } = string.Empty;
    public string ShadowMedium { get; init; } = string.Empty;
    public string ShadowStrong { get; init; } = string.Empty;
}

public sealed class TypographyTokens
{
    public FontTokens Font { get; init; } = new();
    public LineTokens Line { get; init; } = new();
}

public sealed class FontTokens
{
    public string Family { get; init; } = string.Empty;
    public string Mono { get; init; } = string.Empty;
    public Dictionary<string, string> Sizes { get; init; } = new();
    public Dictionary<string, int> Weights { get; init; } = new();
}

public sealed class LineTokens
{
    public Dictionary<string, decimal> Heights { get; init; } = new();
}

public sealed class SpacingTokens
{
    public List<int> Scale { get; init; } = new();
}

public sealed class ElevationTokens
{
    /// <summary>
    /// Level name → elevation value.
    /// </summary>
    public Dictionary<string, string> Levels { get; init; } = new();
}

public sealed class GridTokens
{
    public int ColumnCount { get; init; }
    public int DefaultGap { get; init; }
    public int DenseGap { get; init; }
    public int WideGap { get; init; }
}

public sealed class ThemeOverrideFile
{
    public ColorOverride? Colors { get; init; }
}

public sealed class ColorOverride
{
    /// <summary>
    /// Each color is nullable, so a color that was never set can be told apart from one set to an
    /// empty string.
    /// </summary>
    public string? Primary { get; init; }
    public string? Secondary { get; init; }
    public string? Accent { get; init; }
    public string? Success { get; init; }
    public string? Warning { get; init; }
    public string? Danger { get; init; }
    public string? Background { get; init; }
    public string? Surface { get; init; }
    public string? Panel { get; init; }
    /// <summary>
    /// Text colors sit one level deeper, so a null Text leaves all three text shades unset
    /// together.
    /// </summary>
    public TextOverride? Text { get; init; }
    public string? Border { get; init; }
    public string? Divider { get; init; }
}

public sealed class TextOverride
{
    public string? Primary { get; init; }
    public string? Secondary { get; init; }
    public string? Muted { get; init; }
}
