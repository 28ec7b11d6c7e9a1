/*
 * Holds a product overlay: a name, an optional brand ramp path and a token map.
 */
namespace Core.Presentation.Theme;

public sealed class ProductThemeOverlayFile
{
    public string Name { get; init; } = string.Empty;

    public string? BrandRampPath { get; init; }

    public Dictionary<string, string> Tokens { get; init; } = new();
}
