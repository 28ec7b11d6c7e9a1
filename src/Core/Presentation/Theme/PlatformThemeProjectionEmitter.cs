/*
 * Generates XAML resource dictionaries for Avalonia and MAUI from the theme's design tokens. Emit
 * finds the source tree by probing for a marker token file. It loads and resolves the canonical
 * token map through ThemeEmitter and merges it into the semantic map read from the compiled tokens
 * JSON. The tokens are then split by key prefix into seven category maps, and each map is written
 * as one dictionary file into every Avalonia and MAUI output directory. AppendEntries picks each
 * entry's XAML type from the value text: hex color, boolean, number (optionally with a px suffix),
 * or otherwise string.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace Core.Presentation.Theme;

public static class PlatformThemeProjectionEmitter
{
    /// <summary>
    /// Runs in a fixed order: locate the roots, load and merge the tokens, build the maps, then
    /// write the files. It throws before writing anything if no root layout matches, or if the
    /// compiled tokens file is missing, malformed or deserializes to null. Existing output files
    /// are overwritten.
    /// </summary>
    public static void Emit(string repoRoot)
    {
        var coreSourceRoot = ResolveCoreSourceRoot(repoRoot);
        var presentationRoot = ResolvePresentationRoot(coreSourceRoot);

        var tokensDir = Path.Combine(presentationRoot, "tokens");
        var canonicalTokens = ThemeEmitter.ResolveAll(ThemeEmitter.LoadCanonicalTokenMap(tokensDir));
        // This file must exist, since DeserializeFile reads it unconditionally.
        var compiledPath = Path.Combine(presentationRoot, "wwwroot", "theme", "compiled", "tokens.json");
        var compiled = DeserializeFile<CompiledThemeTokensFile>(compiledPath);
        // The compiled semantic values are resolved against the canonical map. The result is
        // mutated below, so it must be a writable dictionary.
        var compiledSemantic = ThemeEmitter.ResolveMap(compiled.Semantic, canonicalTokens);

        // Ensure explicit semantic/state tokens always flow into platform projections,
        // even when compiled semantic snapshots are stale.
        foreach (var kv in canonicalTokens)
        {
            // The prefix test ignores case. A canonical value replaces the compiled value stored
            // under the same key.
            if (kv.Key.StartsWith("semantic.", StringComparison.OrdinalIgnoreCase) ||
                kv.Key.StartsWith("brand.", StringComparison.OrdinalIgnoreCase) ||
                kv.Key.StartsWith("state.", StringComparison.OrdinalIgnoreCase))
            {
                compiledSemantic[kv.Key] = kv.Value;
            }
        }

        // All four directories are written whether or not they already exist, and each receives
        // identical content.
        var avaloniaRoots = new[]
        {
            Path.Combine(coreSourceRoot, "Avalonia", "Styles", "Generated"),
            Path.Combine(coreSourceRoot, "Avalonia", "Themes", "Generated"),
            Path.Combine(coreSourceRoot, "Core.Avalonia", "Styles", "Generated"),
            Path.Combine(coreSourceRoot, "Core.Avalonia", "Themes", "Generated")
        };

        // The third root sits under the presentation root, not the core source root.
        var mauiRoots = new[]
        {
            Path.Combine(coreSourceRoot, "Maui", "Resources", "Themes", "Generated"),
            Path.Combine(coreSourceRoot, "Core.Maui", "Resources", "Themes", "Generated"),
            Path.Combine(presentationRoot, "Maui", "Generated")
        };

        // Keys starting with state. land in both Colors and Semantic. ToDictionary with a
        // case-insensitive comparer throws ArgumentException if the source has two keys that
        // differ only in case.
        var coreColorMap = canonicalTokens
            .Where(p => p.Key.StartsWith("core.gray.", StringComparison.OrdinalIgnoreCase) ||
                        p.Key.StartsWith("state.", StringComparison.OrdinalIgnoreCase))
            .ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);

        // Any compiled semantic key outside these three prefixes is dropped from the output.
        var semanticMap = compiledSemantic
            .Where(p => p.Key.StartsWith("semantic.", StringComparison.OrdinalIgnoreCase) ||
                        p.Key.StartsWith("brand.", StringComparison.OrdinalIgnoreCase) ||
                        p.Key.StartsWith("state.", StringComparison.OrdinalIgnoreCase))
            .ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);

        var typographyMap = canonicalTokens
            .Where(p => p.Key.StartsWith("font.", StringComparison.OrdinalIgnoreCase) ||
                        p.Key.StartsWith("line.", StringComparison.OrdinalIgnoreCase) ||
                        p.Key.StartsWith("letterSpacing.", StringComparison.OrdinalIgnoreCase) ||
                        p.Key.StartsWith("roles.", StringComparison.OrdinalIgnoreCase))
            .ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);

        // Spacing, radius, elevation and motion each take a single prefix. Their values usually
        // end up as x:Double or x:String entries.
        var spacingMap = canonicalTokens
            .Where(p => p.Key.StartsWith("spacing.", StringComparison.OrdinalIgnoreCase))
            .ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);

        var radiusMap = canonicalTokens
            .Where(p => p.Key.StartsWith("radius.", StringComparison.OrdinalIgnoreCase))
            .ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);

        var elevationMap = canonicalTokens
            .Where(p => p.Key.StartsWith("elevation.", StringComparison.OrdinalIgnoreCase))
            .ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);

        var motionMap = canonicalTokens
            .Where(p => p.Key.StartsWith("motion.", StringComparison.OrdinalIgnoreCase))
            .ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);

        // Only Colors and Semantic get companion brushes. CreateDirectory does nothing when the
        // directory already exists.
        foreach (var avaloniaOut in avaloniaRoots)
        {
            Directory.CreateDirectory(avaloniaOut);
            File.WriteAllText(Path.Combine(avaloniaOut, "Colors.axaml"), BuildAvaloniaDictionary(coreColorMap, includeBrushes: true));
            File.WriteAllText(Path.Combine(avaloniaOut, "Semantic.axaml"), BuildAvaloniaDictionary(semanticMap, includeBrushes: true));
            File.WriteAllText(Path.Combine(avaloniaOut, "Typography.axaml"), BuildAvaloniaDictionary(typographyMap, includeBrushes: false));
            File.WriteAllText(Path.Combine(avaloniaOut, "Spacing.axaml"), BuildAvaloniaDictionary(spacingMap, includeBrushes: false));
            File.WriteAllText(Path.Combine(avaloniaOut, "Radius.axaml"), BuildAvaloniaDictionary(radiusMap, includeBrushes: false));
            File.WriteAllText(Path.Combine(avaloniaOut, "Elevation.axaml"), BuildAvaloniaDictionary(elevationMap, includeBrushes: false));
            File.WriteAllText(Path.Combine(avaloniaOut, "Motion.axaml"), BuildAvaloniaDictionary(motionMap, includeBrushes: false));
        }

        foreach (var mauiOut in mauiRoots)
        {
            Directory.CreateDirectory(mauiOut);
            File.WriteAllText(Path.Combine(mauiOut, "Colors.xaml"), BuildMauiDictionary(coreColorMap, includeBrushes: true));
            File.WriteAllText(Path.Combine(mauiOut, "Semantic.xaml"), BuildMauiDictionary(semanticMap, includeBrushes: true));
            File.WriteAllText(Path.Combine(mauiOut, "Typography.xaml"), BuildMauiDictionary(typographyMap, includeBrushes: false));
            File.WriteAllText(Path.Combine(mauiOut, "Spacing.xaml"), BuildMauiDictionary(spacingMap, includeBrushes: false));
            File.WriteAllText(Path.Combine(mauiOut, "Radius.xaml"), BuildMauiDictionary(radiusMap, includeBrushes: false));
            File.WriteAllText(Path.Combine(mauiOut, "Elevation.xaml"), BuildMauiDictionary(elevationMap, includeBrushes: false));
            File.WriteAllText(Path.Combine(mauiOut, "Motion.xaml"), BuildMauiDictionary(motionMap, includeBrushes: false));
        }
    }

    /// <summary>
    /// Avalonia output has no XML declaration and uses the Avalonia and 2006 XAML namespaces.
    /// </summary>
    private static string BuildAvaloniaDictionary(IReadOnlyDictionary<string, string> values, bool includeBrushes)
    {
        var sb = new StringBuilder();
        sb.AppendLine("<ResourceDictionary xmlns=\"https://github.com/avaloniaui\"");
        sb.AppendLine("                    xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">");
        AppendEntries(sb, values, includeBrushes);
        sb.AppendLine("</ResourceDictionary>");
        return sb.ToString();
    }

    /// <summary>
    /// MAUI output adds an XML declaration and uses the MAUI and 2009 XAML namespaces.
    /// </summary>
    private static string BuildMauiDictionary(IReadOnlyDictionary<string, string> values, bool includeBrushes)
    {
        var sb = new StringBuilder();
        sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
        sb.AppendLine("<ResourceDictionary xmlns=\"http://schemas.microsoft.com/dotnet/2021/maui\"");
        sb.AppendLine("                    xmlns:x=\"http://schemas.microsoft.com/winfx/2009/xaml\">");
        AppendEntries(sb, values, includeBrushes);
        sb.AppendLine("</ResourceDictionary>");
        return sb.ToString();
    }

    /// <summary>
    /// Entries are sorted case-insensitively, so the output is stable across runs. Type checks run
    /// in order: color, boolean, number, then string as the fallback. For example, "#1A2B3C"
    /// becomes a Color, "true" becomes an x:Boolean, "16px" becomes an x:Double of 16, and "Inter,
    /// sans-serif" becomes an x:String.
    /// </summary>
    private static void AppendEntries(StringBuilder sb, IReadOnlyDictionary<string, string> values, bool includeBrushes)
    {
        foreach (var kv in values.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase))
        {
            if (IsHexColor(kv.Value))
            {
                // The value is written unescaped because the regex admits only '#' and hex digits.
                sb.AppendLine($"  <Color x:Key=\"{Escape(kv.Key)}\">{kv.Value}</Color>");
                if (includeBrushes)
                {
                    // The doubled braces emit literal braces, giving {StaticResource key}. The
                    // brush is written directly after its color, so the referenced key is already
                    // defined above it.
                    sb.AppendLine($"  <SolidColorBrush x:Key=\"brush.{Escape(kv.Key)}\" Color=\"{{StaticResource {Escape(kv.Key)}}}\" />");
                }
                continue;
            }

            // bool.TryParse accepts "True" or "false" in any case. bool.ToString yields "True", so
            // it is lowercased for XAML. A value of "1" is not a boolean and falls through to
            // Double.
            if (bool.TryParse(kv.Value, out var boolValue))
            {
                sb.AppendLine($"  <x:Boolean x:Key=\"{Escape(kv.Key)}\">{boolValue.ToString().ToLowerInvariant()}</x:Boolean>");
                continue;
            }

            if (TryParseNumber(kv.Value, out var number))
            {
                // The invariant culture keeps '.' as the decimal separator on every machine, so
                // 1.5 is written as "1.5" and never "1,5". Any px suffix is not written out.
                sb.AppendLine($"  <x:Double x:Key=\"{Escape(kv.Key)}\">{number.ToString(CultureInfo.InvariantCulture)}</x:Double>");
                continue;
            }

            // The fallback escapes the value as well as the key, because arbitrary text may
            // contain XML special characters.
            sb.AppendLine($"  <x:String x:Key=\"{Escape(kv.Key)}\">{Escape(kv.Value)}</x:String>");
        }
    }

    /// <summary>
    /// The first attempt parses the value as a plain invariant float. If that fails and the value
    /// ends in "px" in any case, those two characters are stripped and the rest is parsed. For
    /// example, "12px" gives 12. "12em" and "1,000" give false, because Float style allows no
    /// thousands separator. "px" alone leaves an empty string, which fails to parse.
    /// </summary>
    private static bool TryParseNumber(string input, out double value)
    {
        if (double.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            return true;

        if (input.EndsWith("px", StringComparison.OrdinalIgnoreCase) &&
            double.TryParse(input[..^2], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only 6 or 8 hex digits after '#' match, so "#FFF" becomes an x:String.
    /// </summary>
    private static bool IsHexColor(string value) => HexColorRegex.IsMatch(value);

    /// <summary>
    /// '&amp;' is replaced first so the entities added afterwards are not escaped twice. For
    /// example, "a&lt;b" becomes "a&amp;lt;b". If '&amp;' ran last, this would turn into
    /// "a&amp;amp;lt;b".
    /// </summary>
    private static string Escape(string value) => value
        .Replace("&", "&amp;", StringComparison.Ordinal)
        .Replace("<", "&lt;", StringComparison.Ordinal)
        .Replace(">", "&gt;", StringComparison.Ordinal)
        .Replace("\"", "&quot;", StringComparison.Ordinal)
        .Replace("'", "&apos;", StringComparison.Ordinal);

    /// <summary>
    /// As a static field, it is initialized before its first use, so placing it after its callers
    /// is harmless.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex HexColorRegex = new("^#(?:[A-Fa-f0-9]{6}|[A-Fa-f0-9]{8})$", System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// The camelCase policy plus case-insensitive matching maps both "semantic" and "Semantic" onto
    /// the same property. A JSON literal null yields null, which is reported with the file path.
    /// </summary>
    private static T DeserializeFile<T>(string filePath)
    {
        var json = File.ReadAllText(filePath);
        var value = JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true
        });

        if (value is null)
            throw new InvalidOperationException($"Unable to deserialize '{filePath}'.");

        return value;
    }

    /// <summary>
    /// Four layouts are tried in order, and the first candidate directory that contains the marker
    /// token file wins. For example, with repoRoot "/r",
    /// "/r/Core/Presentation/tokens/color.core-gray.json" selects "/r/Core". If that is absent,
    /// "/r/_src/Core.Presentation/tokens/…" selects "/r/_src", followed by Core/_src and then
    /// Core/src.
    /// </summary>
    private static string ResolveCoreSourceRoot(string repoRoot)
    {
        // Only this layout names the folder Presentation; the others expect Core.Presentation.
        var monorepoCandidate = Path.Combine(repoRoot, "Core");
        var monorepoSentinel = Path.Combine(monorepoCandidate, "Presentation", "tokens", "color.core-gray.json");
        if (Directory.Exists(monorepoCandidate) && File.Exists(monorepoSentinel))
            return monorepoCandidate;

        var tier1BootstrapCandidate = Path.Combine(repoRoot, "_src");
        var tier1BootstrapSentinel = Path.Combine(tier1BootstrapCandidate, "Core.Presentation", "tokens", "color.core-gray.json");
        if (Directory.Exists(tier1BootstrapCandidate) && File.Exists(tier1BootstrapSentinel))
            return tier1BootstrapCandidate;

        var tier3BootstrapCandidate = Path.Combine(repoRoot, "Core", "_src");
        var tier3BootstrapSentinel = Path.Combine(tier3BootstrapCandidate, "Core.Presentation", "tokens", "color.core-gray.json");
        if (Directory.Exists(tier3BootstrapCandidate) && File.Exists(tier3BootstrapSentinel))
            return tier3BootstrapCandidate;


        var tier3Candidate = Path.Combine(repoRoot, "Core", "src");
        var tier3Sentinel = Path.Combine(tier3Candidate, "Core.Presentation", "tokens", "color.core-gray.json");
        if (Directory.Exists(tier3Candidate) && File.Exists(tier3Sentinel))
            return tier3Candidate;

        throw new DirectoryNotFoundException($"Could not locate Core.Presentation under '{repoRoot}'. Expected Core/Presentation or repo _src/Core.Presentation layout.");
    }

    /// <summary>
    /// A Presentation folder is preferred when present. Otherwise the Core.Presentation path is
    /// returned without checking that it exists, which relies on the marker check made earlier.
    /// </summary>
    private static string ResolvePresentationRoot(string coreSourceRoot)
    {
        var renamed = Path.Combine(coreSourceRoot, "Presentation");
        if (Directory.Exists(renamed))
            return renamed;

        return Path.Combine(coreSourceRoot, "Core.Presentation");
    }
}
