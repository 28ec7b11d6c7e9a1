/*
 * Serves SVG markup for named icons from a folder on disk, using manifest.json in that folder to
 * map each icon name to a relative file path. The manifest is read lazily on the first cache miss.
 * Each icon's text is cached case-insensitively after its first successful read, so later calls
 * skip the disk. GetSvg is the single entry point, and GetStream and SvgIcon only repackage its
 * result as UTF-8 bytes or as a Blazor fragment.
 */
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Core.Presentation.Icons;

public sealed class IconLoader
{
    private readonly string iconRootPath;
    private readonly string manifestPath;
    private readonly Lazy<IReadOnlyDictionary<string, string>> manifest;
    /// <summary>
    /// Keys compare case-insensitively, like the manifest, so "Add" and "add" share one cache entry
    /// and one file read.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> iconCache = new(StringComparer.OrdinalIgnoreCase);

    public IconLoader(string iconRootPath)
    {
        this.iconRootPath = iconRootPath;
        manifestPath = Path.Combine(iconRootPath, "manifest.json");
        // Lazy defers reading the manifest until the first lookup that misses the cache; because a
        // Lazy built from a factory caches exceptions, a missing or invalid manifest keeps failing
        // on every later miss for the life of this loader.
        manifest = new Lazy<IReadOnlyDictionary<string, string>>(LoadManifest);
    }

    public string GetSvg(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("Icon name must not be empty.", nameof(name));

        // If LoadSvg throws, nothing is stored, so a missing file is retried on the next call;
        // under concurrent first calls the factory may run more than once for the same name.
        return iconCache.GetOrAdd(name, LoadSvg);
    }

    public Stream GetStream(string name)
        => new MemoryStream(Encoding.UTF8.GetBytes(GetSvg(name)));

    public RenderFragment SvgIcon(string name) => builder =>
    {
        builder.OpenElement(0, "span");
        // The SVG is inserted as raw markup, not escaped text, and GetSvg runs on every render but
        // hits the cache after the first.
        builder.AddMarkupContent(1, GetSvg(name));
        builder.CloseElement();
    };

    private string LoadSvg(string name)
    {
        // The error lists every manifest key in sorted order so a mistyped name can be compared
        // against what exists.
        if (!manifest.Value.TryGetValue(name, out var relativePath))
            throw new KeyNotFoundException(
                $"Icon '{name}' was not found in '{manifestPath}'. " +
                $"Available icons: {string.Join(", ", manifest.Value.Keys.OrderBy(x => x))}");

        var absolutePath = Path.Combine(iconRootPath, relativePath);

        if (!File.Exists(absolutePath))
            throw new FileNotFoundException(
                $"Icon '{name}' is mapped to '{relativePath}', but the SVG file does not exist at '{absolutePath}'.",
                absolutePath);

        return File.ReadAllText(absolutePath);
    }

    private IReadOnlyDictionary<string, string> LoadManifest()
    {
        if (!File.Exists(manifestPath))
            throw new FileNotFoundException(
                $"Icon manifest file was not found at '{manifestPath}'.", manifestPath);

        var manifestContent = File.ReadAllText(manifestPath);
        var manifestValues = JsonSerializer.Deserialize<Dictionary<string, string>>(manifestContent);

        // A JSON literal null deserializes to null and {} to an empty map, and both are rejected
        // here; malformed JSON has already thrown in Deserialize.
        if (manifestValues is null || manifestValues.Count == 0)
            throw new InvalidOperationException($"Icon manifest '{manifestPath}' is empty or invalid.");

        // Re-keyed case-insensitively to match the cache; a manifest with two keys differing only
        // in case makes this constructor throw.
        return new Dictionary<string, string>(manifestValues, StringComparer.OrdinalIgnoreCase);
    }
}
