/*
 * Checks the artifacts that ThemeEmitter writes into the temporary tree from TestTheme: the web
 * CSS with light and dark blocks, the Avalonia and MAUI resource dictionaries, the compiled tokens
 * and the Telerik map. It also checks the errors from reference resolution and the values exposed
 * by the provider that CoreThemeLoader builds.
 */
using System.Text.RegularExpressions;
using Core.Presentation.Theme;

namespace Core.Presentation.Tests;

public sealed class ThemeTests
{
    /// <summary>
    /// Builds a path under &lt;root&gt;/Core/Presentation in the temporary tree.
    /// </summary>
    private static string PresentationPath(params string[] parts) =>
        Path.Combine([TestTheme.Root, "Core", "Presentation", .. parts]);

    [Fact]
    public void EnsureCompiledArtifacts_WritesResolvedLightAndDarkCss()
    {
        var css = File.ReadAllText(PresentationPath("wwwroot", "Web", "compiled-theme.css"));
        // Ordinal search for the dark selector; everything before it belongs to the light :root
        // block.
        var darkStart = css.IndexOf("html[data-theme=\"dark\"] {", StringComparison.Ordinal);

        Assert.StartsWith(":root {", css);
        Assert.True(darkStart > 0);
        // No unresolved "{name}" token reference may remain in the CSS.
        Assert.DoesNotMatch(@"\{[\w.-]+\}", css);
        var surface = new Regex("--core-semantic-semantic-surface: (.+);");
        // The semantic surface value must differ between the light part and the dark part.
        Assert.NotEqual(surface.Match(css[..darkStart]).Groups[1].Value, surface.Match(css[darkStart..]).Groups[1].Value);
        Assert.True(File.Exists(Path.Combine(TestTheme.ThemeDirectory, "compiled", "tokens.json")));
        Assert.True(File.Exists(PresentationPath("themes", "base.telerik-map.json")));
    }

    [Fact]
    public void Emit_ProjectsTokensIntoAvaloniaAndMauiDictionaries()
    {
        var colors = File.ReadAllText(Path.Combine(TestTheme.Root, "Core", "Avalonia", "Styles", "Generated", "Colors.axaml"));
        var spacing = File.ReadAllText(Path.Combine(TestTheme.Root, "Core", "Maui", "Resources", "Themes", "Generated", "Spacing.xaml"));

        Assert.Contains("<Color x:Key=\"core.gray.900\">#212529</Color>", colors);
        Assert.Contains("<SolidColorBrush x:Key=\"brush.core.gray.900\" Color=\"{StaticResource core.gray.900}\" />", colors);
        Assert.Contains("<x:Double x:Key=\"spacing.kendo.4\">16</x:Double>", spacing);
    }

    [Fact]
    public void ResolveAll_ThrowsOnCircularAndMissingReferences()
    {
        // A two-token cycle must fail with the chain a -> b -> a, and a reference to an absent
        // token must quote it in its braces.
        var circular = Assert.Throws<InvalidOperationException>(() =>
            ThemeEmitter.ResolveAll(new Dictionary<string, string> { ["a"] = "{b}", ["b"] = "{a}" }));
        var missing = Assert.Throws<InvalidOperationException>(() =>
            ThemeEmitter.ResolveAll(new Dictionary<string, string> { ["a"] = "{nowhere}" }));

        Assert.Contains("Circular token reference detected: a -> b -> a", circular.Message);
        Assert.Equal("Missing token reference '{nowhere}'.", missing.Message);
    }

    [Fact]
    public void Load_BuildsTheProviderFromTheCompiledTokens()
    {
        var provider = CoreThemeLoader.Load(TestTheme.ThemeDirectory);

        Assert.Equal("#FFFFFF", provider.GetSemantic("card.background"));
        // An absent key returns the given fallback.
        Assert.Equal("none", provider.GetSemantic("no.such.key", "none"));
        Assert.Equal(600, provider.Theme.Typography.Font.Weights["semibold"]);
        Assert.Equal("9999px", provider.Theme.Radius.Pill);
        Assert.Equal("#2563EB", provider.TelerikOverrides["--kendo-color-primary"]);
    }
}
