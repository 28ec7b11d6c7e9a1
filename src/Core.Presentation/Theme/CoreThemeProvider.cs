namespace Core.Presentation.Theme;


/// <summary>
/// ICoreThemeProvider implementation that holds theme tokens
/// and Telerik overrides.
/// </summary>
public sealed class CoreThemeProvider : ICoreThemeProvider
{
    public CoreThemeProvider(CoreThemeBundle theme, IReadOnlyDictionary<string, string> telerikOverrides)
    {
        Theme = theme;
        TelerikOverrides = telerikOverrides;
    }

    public CoreThemeBundle Theme { get; }

    /// <summary>
    /// Telerik.Blazor theme override tokens.
    /// </summary>
    public IReadOnlyDictionary<string, string> TelerikOverrides { get; }
    /// <summary>
    /// A missing key returns fallback, empty by default; a null key throws ArgumentNullException,
    /// and matching follows the Semantic dictionary's own comparer.
    /// </summary>
    public string GetSemantic(string key, string fallback = "")
        => Theme.Semantic.TryGetValue(key, out var v) ? v : fallback;
}
