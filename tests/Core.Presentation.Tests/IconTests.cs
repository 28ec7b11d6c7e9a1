/*
 * Checks that every name in IconRegistry resolves to SVG markup both through IconLoader on the
 * source Icons folder and through UiIconCatalog, and how each loader reports what it cannot
 * resolve.
 */
using Core.Presentation.Icons;

namespace Core.Presentation.Tests;

public sealed class IconTests
{
    private static readonly string IconRoot = TestTheme.SourceDirectory(Path.Combine("Core.Presentation", "Icons"));

    [Fact]
    public void EveryRegisteredName_LoadsFromTheFolderAndTheEmbeddedCatalog()
    {
        var loader = new IconLoader(IconRoot);
        var catalog = new UiIconCatalog();

        foreach (var name in IconRegistry.All)
        {
            Assert.StartsWith("<svg", loader.GetSvg(name));
            Assert.StartsWith("<svg", catalog.GetSvg(name));
        }

        // The colour argument ends up in the stroke attribute of the returned SVG.
        Assert.Contains("stroke=\"#FF0000\"", catalog.GetSvg(IconRegistry.Add, "#FF0000"));
        Assert.Equal("filter_list", catalog.GetLegacyMaterial(IconRegistry.Filter));
    }

    [Fact]
    public void LoadersReportWhatTheyCannotResolve()
    {
        var root = Directory.CreateTempSubdirectory("core-icons-").FullName;
        // The manifest maps two names to SVG files that are never written, so name lookup succeeds
        // but reading the file fails.
        File.WriteAllText(Path.Combine(root, "manifest.json"), "{\"add\":\"svg/plus.svg\",\"edit\":\"svg/pencil.svg\"}");
        var loader = new IconLoader(root);

        Assert.Throws<ArgumentException>(() => loader.GetSvg(" "));
        var unknown = Assert.Throws<KeyNotFoundException>(() => loader.GetSvg("rocket"));
        // The unknown-name message ends with the manifest's keys, here "add, edit".
        Assert.EndsWith("Available icons: add, edit", unknown.Message);
        Assert.Throws<FileNotFoundException>(() => loader.GetSvg("add"));
        // A root with no manifest also fails with FileNotFoundException.
        Assert.Throws<FileNotFoundException>(() => new IconLoader(Path.Combine(root, "none")).GetSvg("add"));
        Assert.Throws<KeyNotFoundException>(() => new UiIconCatalog().Resolve("rocket"));
    }
}
