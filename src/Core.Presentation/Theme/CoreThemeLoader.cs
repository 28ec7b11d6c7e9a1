/*
 * Reads the compiled tokens.json from the theme directory and resolves it through ThemeEmitter
 * into flat, semantic and Telerik maps. It then groups the flat keys by prefix into typed
 * typography, spacing, elevation and radius tokens. Missing keys give empty strings or empty
 * collections, and values that fail to parse throw.
 */
using System.Globalization;
using System.Text.Json;

namespace Core.Presentation.Theme;

/// <summary>
/// Builds a CoreThemeProvider from the compiled theme tokens that ThemeEmitter writes.
/// The host calls ThemeEmitter.EnsureCompiledArtifacts first, where it has the token sources.
/// </summary>
public static class CoreThemeLoader
{
    public static CoreThemeProvider Load(string themeDirectoryPath)
    {
        var compiledPath = Path.Combine(themeDirectoryPath, "compiled", "tokens.json");
        // A missing file makes ReadAllText throw; a file whose content deserializes to null throws
        // here instead.
        var compiled = JsonSerializer.Deserialize<CompiledThemeTokensFile>(File.ReadAllText(compiledPath))
            ?? throw new InvalidOperationException($"Unable to deserialize '{compiledPath}'.");
        var maps = ThemeEmitter.ResolveThemeMaps(compiled.Tokens);
        var tokens = maps.Tokens;

        var typography = new TypographyTokens
        {
            Font = new FontTokens
            {
                Family = tokens.GetValueOrDefault("font.family", string.Empty),
                Mono = tokens.GetValueOrDefault("font.family.mono", string.Empty),
                Sizes = Group(tokens, "font.sizes.", value => value),
                Weights = Group(tokens, "font.weights.", value => int.Parse(value, CultureInfo.InvariantCulture))
            },
            Line = new LineTokens
            {
                Heights = Group(tokens, "line.heights.", value => decimal.Parse(value, CultureInfo.InvariantCulture))
            }
        };
        // The key suffixes are ordered as integers, so "10" sorts after "2" rather than before it.
        // The scale becomes a list in that order, and a non-numeric suffix throws FormatException.
        var spacing = new SpacingTokens
        {
            Scale = Group(tokens, "spacing.kendo.", value => int.Parse(value, CultureInfo.InvariantCulture))
                .OrderBy(pair => int.Parse(pair.Key, CultureInfo.InvariantCulture))
                .Select(pair => pair.Value)
                .ToList()
        };

        var theme = new CoreThemeBundle(
            new ColorTokens(),
            typography,
            spacing,
            new ElevationTokens { Levels = Group(tokens, "elevation.levels.", value => value) },
            new RadiusTokens { Pill = tokens.GetValueOrDefault("radius.pill", string.Empty) },
            new LayoutTokens(),
            maps.Semantic);

        return new CoreThemeProvider(theme, maps.Telerik);
    }

    /// <summary>
    /// Group strips the prefix from each matching key, so "font.sizes.md" becomes "md". Matching
    /// and the result are both case-insensitive, so two suffixes that differ only in case make
    /// ToDictionary throw.
    /// </summary>
    private static Dictionary<string, T> Group<T>(
        IReadOnlyDictionary<string, string> tokens,
        string prefix,
        Func<string, T> parse)
    {
        return tokens
            .Where(pair => pair.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            .ToDictionary(pair => pair.Key[prefix.Length..], pair => parse(pair.Value), StringComparer.OrdinalIgnoreCase);
    }
}
