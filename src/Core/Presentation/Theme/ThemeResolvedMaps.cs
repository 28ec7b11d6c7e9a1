/*
 * Immutable record grouping three string maps: Tokens, Semantic and Telerik.
 */
namespace Core.Presentation.Theme;

public sealed record ThemeResolvedMaps(
    Dictionary<string, string> Tokens,
    Dictionary<string, string> Semantic,
    Dictionary<string, string> Telerik);
