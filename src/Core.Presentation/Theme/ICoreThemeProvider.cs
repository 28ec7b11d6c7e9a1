namespace Core.Presentation.Theme;

/// <summary>
/// Supplies the resolved theme and its Telerik overrides to the themed components.
/// </summary>
public interface ICoreThemeProvider
{
    CoreThemeBundle Theme { get; }

    IReadOnlyDictionary<string, string> TelerikOverrides { get; }

    string GetSemantic(string key, string fallback = "");
}
