/*
 * Holds the deserialized compiled tokens JSON; the projection emitter reads only its Semantic map.
 */
namespace Core.Presentation.Theme;

public sealed class CompiledThemeTokensFile
{
    public string GeneratedAtUtc { get; init; } = string.Empty;

    public Dictionary<string, string> Tokens { get; init; } = new();

    public Dictionary<string, string> Semantic { get; init; } = new();
}
