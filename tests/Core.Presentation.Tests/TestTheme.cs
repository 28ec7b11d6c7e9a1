/*
 * Builds the theme folder that the tests read: the source token files are copied into a fresh
 * temporary tree with the same layout and compiled there, once per test process.
 */
using Core.Presentation.Theme;

namespace Core.Presentation.Tests;

/// <summary>
/// Compiles a copy of the shipped token files in a temporary &lt;root&gt;/Core/Presentation, so that no run writes into src/.
/// </summary>
internal static class TestTheme
{
    /// <summary>
    /// Lazy runs Compile at most once, so every test shares one compiled directory.
    /// </summary>
    private static readonly Lazy<string> Compiled = new(Compile);

    /// <summary>
    /// Four levels up from &lt;root&gt;/Core/Presentation/wwwroot/theme is the temporary root.
    /// </summary>
    public static string Root => Path.GetFullPath(Path.Combine(ThemeDirectory, "..", "..", "..", ".."));

    public static string ThemeDirectory => Compiled.Value;

    public static string SourceDirectory(string relativePath)
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test binary folder to the one holding Core.Presentation.slnx; if no
        // ancestor holds it, the loop reaches a null parent and throws.
        while (!File.Exists(Path.Combine(directory.FullName, "Core.Presentation.slnx")))
            directory = directory.Parent!;

        return Path.Combine(directory.FullName, "src", relativePath);
    }

    private static string Compile()
    {
        var root = Directory.CreateTempSubdirectory("core-theme-").FullName;
        var tokens = Path.Combine(root, "Core", "Presentation", "tokens");
        Directory.CreateDirectory(tokens);
        foreach (var file in Directory.GetFiles(SourceDirectory(Path.Combine("Core", "Presentation", "tokens"))))
            File.Copy(file, Path.Combine(tokens, Path.GetFileName(file)));

        var themeDirectory = Path.Combine(root, "Core", "Presentation", "wwwroot", "theme");
        // Outputs are written relative to this tree, which is why the tokens were copied into the
        // matching Core/Presentation layout first.
        ThemeEmitter.EnsureCompiledArtifacts(themeDirectory);
        return themeDirectory;
    }
}
