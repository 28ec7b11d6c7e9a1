/*
 * Maps semantic icon keys to descriptors and serves the SVG markup that is embedded as assembly
 * resources. The parameterless constructor builds descriptors from the embedded
 * ui-icon-catalog.json, and the other accepts any descriptor set. Every key lookup is
 * case-insensitive. On the first GetSvg call, all embedded .svg resources are read once into a map
 * keyed by normalized relative path. GetSvg then joins a descriptor's RelativeSvgPath to that map
 * and can replace currentColor with a caller's color.
 */
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace Core.Presentation.Icons;

/// <summary>
/// Canonical icon descriptor for UI usage in Core (catalog = key → Tabler/custom asset in
/// <c>ui-icon-catalog.json</c> or manifest). Legacy Material id keeps compatibility resolution only.
/// </summary>
public sealed record UiIconDescriptor(
    string Key,
    string Family,
    string Asset,
    string? LegacyMaterial,
    string RelativeSvgPath);

public sealed class UiIconCatalog
{
    private readonly Dictionary<string, UiIconDescriptor> _byKey;
    private readonly Lazy<IReadOnlyDictionary<string, string>> _embeddedSvgByPath;

    public UiIconCatalog() : this(LoadCatalogFromEmbedded())
    {
    }

    public UiIconCatalog(IEnumerable<UiIconDescriptor> descriptors)
    {
        // Building the dictionary enumerates the descriptors, which is when the lazy catalog
        // iterator actually reads the JSON; two keys differing only in case throw here.
        _byKey = descriptors.ToDictionary(descriptor => descriptor.Key, StringComparer.OrdinalIgnoreCase);
        // The SVG resources are not read until GetSvg first needs them, and then only once.
        _embeddedSvgByPath = new(LoadEmbeddedSvgs);
    }

    public IReadOnlyCollection<string> Keys => _byKey.Keys;

    /// <summary>
    /// When the key is absent, descriptor is null despite its non-nullable type, so callers must
    /// check the return value first.
    /// </summary>
    public bool TryResolve(string key, out UiIconDescriptor descriptor) =>
        _byKey.TryGetValue(key, out descriptor!);

    public UiIconDescriptor Resolve(string key)
    {
        if (!TryResolve(key, out var descriptor))
        {
            throw new KeyNotFoundException($"Icon key '{key}' was not found in the Core UI icon catalog.");
        }

        return descriptor;
    }

    /// <summary>
    /// Embedded SVG for UI layers (same Tabler path as Blazor Web uses).
    /// Pass <paramref name="strokeColor"/> as a CSS color for <c>currentColor</c> replacement when needed.
    /// </summary>
    public string GetSvg(string key, string? strokeColor = null)
    {
        var descriptor = Resolve(key);
        // Both sides go through NormalizePath, so a descriptor path with backslashes or a leading
        // slash still matches.
        if (!_embeddedSvgByPath.Value.TryGetValue(NormalizePath(descriptor.RelativeSvgPath), out var svg))
        {
            throw new FileNotFoundException($"SVG for icon '{key}' ({descriptor.RelativeSvgPath}) is not embedded.");
        }

        if (!string.IsNullOrWhiteSpace(strokeColor))
        {
            // Replaces every ordinal occurrence of currentColor; a null or whitespace color
            // returns the SVG unchanged.
            return svg.Replace("currentColor", strokeColor, StringComparison.Ordinal);
        }

        return svg;
    }

    public Stream OpenSvgStream(string key, string? strokeColor = null) =>
        new MemoryStream(Encoding.UTF8.GetBytes(GetSvg(key, strokeColor)));

    /// <summary>
    /// Returns null both for an unknown key and for a known entry that has no legacyMaterial
    /// string.
    /// </summary>
    public string? GetLegacyMaterial(string key) =>
        TryResolve(key, out var descriptor) ? descriptor.LegacyMaterial : null;

    private static IEnumerable<UiIconDescriptor> LoadCatalogFromEmbedded()
    {
        var assembly = typeof(UiIconCatalog).Assembly;
        // If several resource names end with ui-icon-catalog.json, the first one returned by the
        // assembly wins.
        var resourceName = assembly
                               .GetManifestResourceNames()
                               .FirstOrDefault(name => name.EndsWith("ui-icon-catalog.json", StringComparison.OrdinalIgnoreCase))
                           ?? throw new FileNotFoundException("Embedded ui-icon-catalog.json was not found in Core.Presentation.");

        using var stream = assembly.GetManifestResourceStream(resourceName)
                           ?? throw new FileNotFoundException($"Could not open embedded resource '{resourceName}'.");
        // This method is an iterator, so the stream and document stay open until the caller
        // finishes enumerating, and the not-found exceptions surface during that enumeration.
        using var document = JsonDocument.Parse(stream);

        // Embedded `ui-icon-catalog.json` maps each semantic key to `{ family, asset, legacyMaterial }`.
        // `asset` is the Tabler or custom icon basename; `family` picks `svg/tabler/` vs `svg/` when
        // resolving `RelativeSvgPath`.
        foreach (var property in document.RootElement.EnumerateObject())
        {
            var value = property.Value;
            // A missing or non-string family counts as tabler.
            var family = ReadString(value, "family") ?? "tabler";
            var asset = ReadString(value, "asset") ?? throw new InvalidOperationException($"Catalog entry '{property.Name}' is missing asset.");
            // For example, {"asset":"plus"} gives svg/tabler/plus.svg, while
            // {"family":"custom","asset":"logo"} gives svg/logo.svg.
            var relativeSvgPath = family.Equals("tabler", StringComparison.OrdinalIgnoreCase)
                ? $"svg/tabler/{asset}.svg"
                : $"svg/{asset}.svg";
            yield return new UiIconDescriptor(
                property.Name,
                family,
                asset,
                ReadString(value, "legacyMaterial"),
                relativeSvgPath);
        }
    }

    /// <summary>
    /// Yields null when the property is absent or not a JSON string, such as a number.
    /// </summary>
    private static string? ReadString(JsonElement element, string name) =>
        element.TryGetProperty(name, out var property) && property.ValueKind == JsonValueKind.String
            ? property.GetString()
            : null;

    private static IReadOnlyDictionary<string, string> LoadEmbeddedSvgs()
    {
        var assembly = typeof(UiIconCatalog).Assembly;
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (var resourceName in assembly.GetManifestResourceNames().Where(name => name.EndsWith(".svg", StringComparison.OrdinalIgnoreCase)))
        {
            // Resources without the .Icons. segment are skipped; the path is taken after its first
            // occurrence.
            var iconsMarker = resourceName.IndexOf(".Icons.", StringComparison.OrdinalIgnoreCase);
            if (iconsMarker < 0)
            {
                continue;
            }

            var iconStart = iconsMarker + ".Icons.".Length;
            // The range drops the trailing ".svg"; for example
            // "Core.Presentation.Icons.svg.tabler.plus.svg" gives "svg.tabler.plus", which becomes
            // "svg/tabler/plus.svg" below.
            var relative = resourceName[iconStart..^4];
            using var stream = assembly.GetManifestResourceStream(resourceName);
            if (stream is null)
            {
                continue;
            }

            using var reader = new StreamReader(stream);
            // Every dot turns into a slash, so a file basename containing dots cannot match its
            // catalog path; a later resource with the same normalized path overwrites an earlier
            // one.
            map[NormalizePath(relative.Replace('.', '/') + ".svg")] = reader.ReadToEnd();
        }

        return map;
    }

    /// <summary>
    /// For example "/svg\x.svg" becomes "svg/x.svg".
    /// </summary>
    private static string NormalizePath(string path) =>
        path.Replace('\\', '/').TrimStart('/');
}
