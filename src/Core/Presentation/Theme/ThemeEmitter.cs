/*
 * Compiles the design-token JSON files into three artifacts: a tokens.json bundle, a Kendo UI
 * variable map template, and a CSS file with a light block and a dark block of custom properties.
 * The token files are flattened into one case-insensitive map of dotted keys. References written
 * as {key} are then expanded in two ways: strictly for the token map itself, where missing or
 * circular references throw, and leniently for the semantic and Kendo templates, which are
 * resolved against those tokens. The dark theme runs the same pipeline after a fixed set of token
 * overrides is laid over the raw tokens. CSS output is sorted or written in a fixed order, the
 * JSON carries a constant timestamp, and files are rewritten only when their text changes.
 * EnsureCompiledArtifacts is the entry point that first locates the repository root.
 */
using System.Text;
using System.Text.Json;

namespace Core.Presentation.Theme;

public static class ThemeEmitter
{
    /// <summary>
    /// Token files are loaded in this order, and when two files produce the same flattened key, the
    /// later file's value wins. The first entry also serves as the sentinel file that
    /// TryResolveCorePresentationRoot looks for under each candidate root. Every listed file must
    /// exist, or loading throws.
    /// </summary>
    public static readonly string[] CanonicalTokenFiles =
    [
        "color.core-gray.json",
        "color.dark.json",
        "color.state.json",
        "color.semantic.json",
        "typography.json",
        "spacing.json",
        "radius.json",
        "elevation.json",
        "motion.json",
        "layout.json",
        "component.card.json",
        "component.button.json",
        "component.input.json",
        "component.navigation.json",
        "component.kpi.json",
        "component.chart.json",
        "component.table.json"
    ];

    /// <summary>
    /// Written into tokens.json instead of the current time, so unchanged tokens serialize to
    /// identical text and WriteTextIfChanged can skip the write.
    /// </summary>
    public const string DeterministicGeneratedAtUtc = "1970-01-01T00:00:00.0000000Z";

    /// <summary>
    /// Entry point from a theme directory: it locates the repository root, writes the compiled
    /// token, map template and CSS files, and then hands the same root to
    /// PlatformThemeProjectionEmitter.Emit. Any exception while locating or compiling stops the
    /// method before Emit runs.
    /// </summary>
    public static void EnsureCompiledArtifacts(string themeDirectoryPath)
    {
        var repoRoot = ResolveRepoRoot(themeDirectoryPath);
        CompileCanonicalArtifacts(repoRoot);
        PlatformThemeProjectionEmitter.Emit(repoRoot);
    }

    /// <summary>
    /// Rebuilds three artifacts under the presentation root. tokens.json gets the raw token map and
    /// the unresolved semantic template; themes/base.telerik-map.json gets the unresolved Kendo
    /// template; Web/compiled-theme.css gets fully resolved light and dark blocks. Both JSON files
    /// are written before any reference is resolved. A missing or circular reference therefore
    /// still leaves them updated, while the CSS is not written.
    /// </summary>
    public static void CompileCanonicalArtifacts(string repoRoot)
    {
        var corePresentationRoot = ResolveCorePresentationRootFromRepoRoot(repoRoot);
        var tokenRoot = Path.Combine(corePresentationRoot, "tokens");
        var compiledTokenPath = Path.Combine(
            corePresentationRoot,
            "wwwroot",
            "theme",
            "compiled",
            "tokens.json");
        var compiledCssPath = Path.Combine(
            corePresentationRoot,
            "wwwroot",
            "Web",
            "compiled-theme.css");
        var baseMapTemplatePath = Path.Combine(
            corePresentationRoot,
            "themes",
            "base.telerik-map.json");

        // CreateDirectory does nothing for folders that already exist. The themes folder is
        // created as well, because the map template is written there from code.
        Directory.CreateDirectory(Path.GetDirectoryName(compiledTokenPath)!);
        Directory.CreateDirectory(Path.GetDirectoryName(compiledCssPath)!);
        Directory.CreateDirectory(Path.GetDirectoryName(baseMapTemplatePath)!);

        // Raw values: references such as {brand.primary} stay as text here, so tokens.json records
        // the source form and not resolved values.
        var tokens = LoadCanonicalTokenMap(tokenRoot);
        var semanticTemplate = BuildSemanticTemplate();
        var compiledTokens = new CompiledThemeTokensFile
        {
            GeneratedAtUtc = DeterministicGeneratedAtUtc,
            Tokens = tokens,
            Semantic = semanticTemplate
        };

        WriteJson(compiledTokenPath, compiledTokens);

        var baseMapTemplate = BuildBaseTelerikMapTemplate();
        WriteJson(baseMapTemplatePath, baseMapTemplate);

        // Light maps come from the raw tokens. Dark maps lay the dark overrides over the same raw
        // tokens before resolving, so any token whose value refers to an overridden key also takes
        // the dark value.
        var maps = ResolveThemeMaps(tokens);
        var darkMaps = ResolveDarkThemeMaps(tokens);
        var compiledCss = EmitCompiledCss(maps.Tokens, maps.Semantic, maps.Telerik, darkMaps.Tokens, darkMaps.Semantic, darkMaps.Telerik);
        WriteTextIfChanged(compiledCssPath, compiledCss);
    }

    /// <summary>
    /// Flattens every canonical file into one case-insensitive map from dotted keys to string
    /// values. Keys from the spacing, radius, elevation, motion and layout files are stored twice,
    /// once bare and once prefixed with the file stem, unless they already start with that stem.
    /// The color.*, component.* and typography files keep their keys exactly as written. Example:
    /// spacing.json containing {"kendo":{"1":"4px"}} yields both kendo.1 and spacing.kendo.1 set to
    /// 4px.
    /// </summary>
    public static Dictionary<string, string> LoadCanonicalTokenMap(string tokenRoot)
    {
        // Case-insensitive, so Brand.Primary and brand.primary are one entry, and references
        // resolved against this map match regardless of case.
        var tokens = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (var fileName in CanonicalTokenFiles)
        {
            var filePath = Path.Combine(tokenRoot, fileName);
            // A missing file aborts the whole load with FileNotFoundException; no partial map is
            // returned.
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"Missing canonical token file: {filePath}");
            }

            // Invalid JSON makes JsonDocument.Parse throw. The document is disposed at the end of
            // each loop iteration.
            using var document = JsonDocument.Parse(File.ReadAllText(filePath));
            // A per-file map, so the prefixing step below sees only this file's keys.
            var fileValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            FlattenJsonElement(document.RootElement, prefix: string.Empty, output: fileValues);

            var namespacePrefix = ResolveNamespacePrefix(Path.GetFileNameWithoutExtension(fileName));
            foreach (var pair in fileValues)
            {
                // Bare keys go into the shared map, so a bare key that appears in several files
                // ends up with the value from the latest file in CanonicalTokenFiles order.
                tokens[pair.Key] = pair.Value;
                // The StartsWith check prevents double prefixing: a key spacing.kendo.1 inside
                // spacing.json stays one entry and never becomes spacing.spacing.kendo.1.
                if (!string.IsNullOrEmpty(namespacePrefix)
                    && !pair.Key.StartsWith($"{namespacePrefix}.", StringComparison.OrdinalIgnoreCase))
                {
                    tokens[$"{namespacePrefix}.{pair.Key}"] = pair.Value;
                }
            }
        }

        return tokens;
    }

    /// <summary>
    /// Finds the directory that contains a recognised presentation root. It first tries exactly
    /// three levels above the theme directory, so X/Core/Presentation/themes gives X. If that
    /// fails, it checks the theme directory itself and then each parent up to the filesystem root,
    /// returning the first match. A relative path is resolved against the current directory by
    /// GetFullPath.
    /// </summary>
    public static string ResolveRepoRoot(string themeDirectoryPath)
    {
        var candidate = Path.GetFullPath(Path.Combine(themeDirectoryPath, "..", "..", ".."));
        if (TryResolveCorePresentationRoot(candidate, out _))
        {
            return candidate;
        }

        var directory = new DirectoryInfo(Path.GetFullPath(themeDirectoryPath));
        while (directory is not null)
        {
            if (TryResolveCorePresentationRoot(directory.FullName, out _))
            {
                return directory.FullName;
            }

            directory = directory.Parent;
        }

        // Reached when no candidate matched any layout that TryResolveCorePresentationRoot knows.
        throw new DirectoryNotFoundException(
            $"Could not locate repo root from theme directory '{themeDirectoryPath}'.");
    }

    /// <summary>
    /// Strictly resolves every key of the map and returns a new case-insensitive map with the same
    /// keys and their {references} expanded. One resolved cache is shared across keys, so each
    /// value is expanded only once. Each top-level key starts with an empty chain for cycle
    /// detection. Throws InvalidOperationException on any missing or circular reference.
    /// </summary>
    public static Dictionary<string, string> ResolveAll(IReadOnlyDictionary<string, string> values)
    {
        var resolved = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (var key in values.Keys)
        {
            ResolveKey(key, values, resolved, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
        }

        return resolved;
    }

    /// <summary>
    /// Resolves a template whose values are references against a token map. The tokens are first
    /// fully resolved, which is strict and may throw. Each template value is then expanded
    /// leniently with ResolveReferences, so a reference to an unknown key stays as literal text
    /// such as {state.info} instead of failing. The result has exactly the template's keys.
    /// </summary>
    public static Dictionary<string, string> ResolveMap(IReadOnlyDictionary<string, string> template, IReadOnlyDictionary<string, string> tokenValues)
    {
        var resolvedTokens = ResolveAll(tokenValues);
        // If a caller passes a template with its own case-sensitive comparer and keys that differ
        // only in case, this case-insensitive ToDictionary throws ArgumentException.
        return template.ToDictionary(
            pair => pair.Key,
            pair => ResolveReferences(pair.Value, resolvedTokens),
            StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Builds the three maps behind one CSS block, and the order matters. First the semantic
    /// template is resolved. Then every token whose key starts with semantic., brand., component.,
    /// state. or alert. is copied in, overwriting template entries of the same name. Finally the
    /// Kendo template is resolved against the tokens merged with that semantic map, where semantic
    /// entries win over tokens of the same name.
    /// </summary>
    public static ThemeResolvedMaps ResolveThemeMaps(IReadOnlyDictionary<string, string> tokens)
    {
        var resolvedTokens = ResolveAll(tokens);
        var semantic = ResolveMap(BuildSemanticTemplate(), resolvedTokens);
        SurfaceDirectThemeTokens(resolvedTokens, semantic);
        var telerik = ResolveMap(BuildBaseTelerikMapTemplate(), MergeMaps(resolvedTokens, semantic));
        return new ThemeResolvedMaps(resolvedTokens, semantic, telerik);
    }

    /// <summary>
    /// Dark variant: copies the tokens, replaces the keys listed in the dark override template with
    /// references to theme.dark.app.* tokens, and then runs the normal pipeline. The overrides are
    /// applied before resolution. When the input is raw, other tokens that refer to an overridden
    /// key, for example through {semantic.surface}, therefore also resolve to the dark value. If a
    /// referenced theme.dark.app.* token is absent, ResolveAll throws.
    /// </summary>
    public static ThemeResolvedMaps ResolveDarkThemeMaps(IReadOnlyDictionary<string, string> tokens)
    {
        // A copy, so the overlay does not modify the caller's map.
        var darkInput = new Dictionary<string, string>(tokens, StringComparer.OrdinalIgnoreCase);
        foreach (var pair in BuildDarkTokenOverrideTemplate())
        {
            darkInput[pair.Key] = pair.Value;
        }

        return ResolveThemeMaps(darkInput);
    }

    /// <summary>
    /// Lenient expansion used on templates. Each pass replaces the first {key} with its value from
    /// the map. It stops at the first unmatched brace, at the first unknown key, or after 32
    /// replacements. Because every pass starts from the first brace, an unknown reference also
    /// blocks all later ones: with a=red, "{a} {x} {a}" becomes "red {x} {a}". Null, blank or
    /// brace-free input is returned unchanged.
    /// </summary>
    public static string ResolveReferences(string input, IReadOnlyDictionary<string, string> values)
    {
        if (string.IsNullOrWhiteSpace(input) || !input.Contains('{'))
        {
            return input;
        }

        var output = input;
        for (var depth = 0; output.Contains('{') && depth < 32; depth++)
        {
            var start = output.IndexOf('{');
            if (start < 0)
            {
                break;
            }

            var end = output.IndexOf('}', start + 1);
            if (end < 0)
            {
                break;
            }

            // The key is taken literally from between the braces, spaces included; an empty pair
            // {} looks up the empty key.
            var referenceKey = output.Substring(start + 1, end - start - 1);
            if (!values.TryGetValue(referenceKey, out var replacement))
            {
                break;
            }

            // The next pass searches from the start again, so a replacement that itself contains a
            // {key} is also expanded, within the same 32-pass limit.
            output = output[..start] + replacement + output[(end + 1)..];
        }

        return output;
    }

    /// <summary>
    /// Semantic layer: maps the short names used in the CSS to references into the token map. Many
    /// entries point at a token of the same name: that copies the token when it exists and
    /// otherwise leaves the literal reference text in place. The rest rename tokens, for example
    /// card.background reads component.card.background. This unresolved form is also written into
    /// tokens.json as the Semantic section.
    /// </summary>
    private static Dictionary<string, string> BuildSemanticTemplate()
    {
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["brand.primary"] = "{brand.primary}",
            ["brand.primary-hover"] = "{brand.primary-hover}",
            ["brand.primary-active"] = "{brand.primary-active}",
            ["brand.accent"] = "{brand.accent}",
            ["brand.info"] = "{state.info}",
            ["semantic.surface"] = "{semantic.surface}",
            ["semantic.surface-alt"] = "{semantic.surface-alt}",
            ["semantic.border"] = "{semantic.border}",
            ["semantic.border-strong"] = "{semantic.border-strong}",
            ["semantic.text"] = "{semantic.text}",
            ["semantic.text-secondary"] = "{semantic.text-secondary}",
            ["semantic.text-inverse"] = "{semantic.text-inverse}",
            ["semantic.muted"] = "{semantic.muted}",
            ["semantic.focus-ring-color"] = "{semantic.focus-ring-color}",
            ["semantic.focus-ring-width"] = "{semantic.focus-ring-width}",
            ["state.success"] = "{state.success}",
            ["state.warning"] = "{state.warning}",
            ["state.error"] = "{state.error}",
            ["state.info"] = "{state.info}",
            ["app.background"] = "{app.background}",
            ["app.surface"] = "{app.surface}",
            ["app.panel"] = "{app.panel}",
            ["app.text.primary"] = "{app.text.primary}",
            ["app.text.secondary"] = "{app.text.secondary}",
            ["app.text.muted"] = "{app.text.muted}",
            ["app.border"] = "{app.border}",
            ["app.border.strong"] = "{app.border.strong}",
            ["card.background"] = "{component.card.background}",
            ["card.border"] = "{component.card.border-color}",
            ["card.radius"] = "{component.card.radius}",
            ["card.elevation"] = "{component.card.elevation}",
            ["card.padding"] = "{component.card.padding}",
            ["card.header.padding"] = "{component.card.padding}",
            ["card.body.padding"] = "{component.card.padding}",
            ["card.footer.paddingY"] = "{spacing.kendo.2}",
            ["card.footer.paddingX"] = "{spacing.kendo.5}",
            ["panel.background"] = "{semantic.surface-alt}",
            ["panel.border"] = "{semantic.border}",
            ["panel.radius"] = "{radius.semantic.radius.panel}",
            ["panel.elevation"] = "{elevation.semantic.elevation.card}",
            ["panel.padding"] = "{spacing.kendo.5}",
            ["panel.header.padding"] = "{spacing.kendo.4}",
            ["panel.body.padding"] = "{spacing.kendo.5}",
            ["metric.value.color"] = "{component.kpi.value.color}",
            ["metric.label.color"] = "{component.kpi.label.color}",
            ["metric.warning.color"] = "{state.warning}",
            ["metric.danger.color"] = "{state.error}",
            ["timeline.node.default"] = "{semantic.text-secondary}",
            ["timeline.node.active"] = "{brand.primary}",
            ["timeline.node.success"] = "{state.success}",
            ["timeline.node.failed"] = "{state.error}",
            ["list.background"] = "{semantic.surface}",
            ["list.border"] = "{semantic.border}",
            ["list.item.hover.background"] = "{semantic.surface-alt}",
            ["alert.error.surface"] = "{alert.error.surface}",
            ["alert.error.border"] = "{alert.error.border}",
            ["alert.error.text"] = "{alert.error.text}",
            ["alert.info.surface"] = "{alert.info.surface}",
            ["alert.info.border"] = "{alert.info.border}",
            ["alert.info.text"] = "{alert.info.text}",
            ["alert.success.surface"] = "{alert.success.surface}",
            ["alert.success.border"] = "{alert.success.border}",
            ["alert.success.text"] = "{alert.success.text}",
            ["alert.warning.surface"] = "{alert.warning.surface}",
            ["alert.warning.border"] = "{alert.warning.border}",
            ["alert.warning.text"] = "{alert.warning.text}",
            ["type.h1.size"] = "{font.sizes.h1}",
            ["type.h1.lineHeight"] = "{line.heights.headings}",
            ["type.h2.size"] = "{font.sizes.h2}",
            ["type.h2.lineHeight"] = "{line.heights.headings}",
            ["type.h3.size"] = "{font.sizes.h3}",
            ["type.h3.lineHeight"] = "{line.heights.headings}",
            ["type.h4.size"] = "{font.sizes.h4}",
            ["type.h4.lineHeight"] = "{line.heights.headings}",
            ["type.body.size"] = "{font.sizes.body}",
            ["type.body.lineHeight"] = "{line.heights.body}",
            ["type.small.size"] = "{font.sizes.sm}",
            ["type.small.lineHeight"] = "{line.heights.small}",
            ["content.maxWidth"] = "{layout.semantic.layout.page.max-width}",
            ["spacing.xs"] = "{spacing.kendo.1}",
            ["spacing.sm"] = "{spacing.kendo.2}",
            ["spacing.md"] = "{spacing.kendo.3}",
            ["spacing.lg"] = "{spacing.kendo.4}",
            ["spacing.xl"] = "{spacing.kendo.6}"
        };
    }

    /// <summary>
    /// Dark overrides that ResolveDarkThemeMaps lays over the tokens. Every value refers to a
    /// theme.dark.app.* key, so those keys must exist in the token map or resolving the dark maps
    /// throws. Keys not listed here keep their light values, except tokens whose raw value refers
    /// to an overridden key.
    /// </summary>
    private static Dictionary<string, string> BuildDarkTokenOverrideTemplate()
    {
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["semantic.surface"] = "{theme.dark.app.surface}",
            ["semantic.surface-alt"] = "{theme.dark.app.surface-alt}",
            ["semantic.border"] = "{theme.dark.app.border}",
            ["semantic.border-strong"] = "{theme.dark.app.border-strong}",
            ["semantic.text"] = "{theme.dark.app.text}",
            ["semantic.text-secondary"] = "{theme.dark.app.text-secondary}",
            ["semantic.text-inverse"] = "{theme.dark.app.text-inverse}",
            ["semantic.muted"] = "{theme.dark.app.muted}",
            ["semantic.focus-ring-color"] = "{theme.dark.app.focus-ring}",
            ["app.background"] = "{theme.dark.app.background}",
            ["app.surface"] = "{theme.dark.app.surface}",
            ["app.panel"] = "{theme.dark.app.surface-alt}",
            ["app.text.primary"] = "{theme.dark.app.text}",
            ["app.text.secondary"] = "{theme.dark.app.text-secondary}",
            ["app.text.muted"] = "{theme.dark.app.muted}",
            ["app.border"] = "{theme.dark.app.border}",
            ["app.border.strong"] = "{theme.dark.app.border-strong}",
            ["component.card.background"] = "{theme.dark.app.surface}",
            ["component.card.border-color"] = "{theme.dark.app.border}",
            ["component.card.body.color"] = "{theme.dark.app.text-secondary}",
            ["component.button.secondary.background"] = "{theme.dark.app.surface}",
            ["component.button.secondary.text"] = "{theme.dark.app.text}",
            ["component.button.secondary.border"] = "{theme.dark.app.border}",
            ["component.button.disabled.background"] = "{theme.dark.app.input-disabled}",
            ["component.button.disabled.text"] = "{theme.dark.app.muted}",
            ["component.input.background"] = "{theme.dark.app.input}",
            ["component.input.text"] = "{theme.dark.app.text}",
            ["component.input.placeholder"] = "{theme.dark.app.muted}",
            ["component.input.border"] = "{theme.dark.app.border}",
            ["component.input.border-hover"] = "{theme.dark.app.border-strong}",
            ["component.input.disabled.background"] = "{theme.dark.app.input-disabled}",
            ["component.input.helper.color"] = "{theme.dark.app.text-secondary}",
            ["component.navigation.background"] = "{theme.dark.app.surface}",
            ["component.navigation.item.text"] = "{theme.dark.app.text-secondary}",
            ["component.navigation.item.icon"] = "{theme.dark.app.text-secondary}",
            ["component.navigation.item.hover.background"] = "{theme.dark.app.surface-alt}",
            ["component.navigation.item.active.background"] = "{theme.dark.app.surface-strong}",
            ["component.navigation.item.active.text"] = "{theme.dark.app.text}",
            ["component.navigation.item.active.icon"] = "{theme.dark.app.text}",
            ["component.navigation.border"] = "{theme.dark.app.border}",
            ["component.kpi.background"] = "{theme.dark.app.surface}",
            ["component.kpi.border"] = "{theme.dark.app.border}",
            ["component.table.background"] = "{theme.dark.app.surface}",
            ["component.table.border"] = "{theme.dark.app.border}",
            ["component.table.header.background"] = "{theme.dark.app.surface-alt}",
            ["component.table.header.text"] = "{theme.dark.app.text}",
            ["component.table.row.text"] = "{theme.dark.app.text-secondary}",
            ["component.table.row.hover"] = "{theme.dark.app.surface-alt}",
            ["component.table.row.selected"] = "{theme.dark.app.table-selected}",
            ["component.table.divider"] = "{theme.dark.app.border}",
            ["component.kpi.value.color"] = "{theme.dark.app.text}",
            ["component.kpi.label.color"] = "{theme.dark.app.muted}",
            ["alert.error.surface"] = "{theme.dark.app.alert.error-surface}",
            ["alert.error.border"] = "{theme.dark.app.alert.error-border}",
            ["alert.error.text"] = "{theme.dark.app.alert.error-text}",
            ["alert.info.surface"] = "{theme.dark.app.alert.info-surface}",
            ["alert.info.border"] = "{theme.dark.app.alert.info-border}",
            ["alert.info.text"] = "{theme.dark.app.alert.info-text}",
            ["alert.success.surface"] = "{theme.dark.app.alert.success-surface}",
            ["alert.success.border"] = "{theme.dark.app.alert.success-border}",
            ["alert.success.text"] = "{theme.dark.app.alert.success-text}",
            ["alert.warning.surface"] = "{theme.dark.app.alert.warning-surface}",
            ["alert.warning.border"] = "{theme.dark.app.alert.warning-border}",
            ["alert.warning.text"] = "{theme.dark.app.alert.warning-text}",
            ["elevation.levels.1"] = "{theme.dark.app.shadow-1}",
            ["elevation.levels.2"] = "{theme.dark.app.shadow-2}",
            ["elevation.levels.3"] = "{theme.dark.app.shadow-3}",
            ["elevation.levels.4"] = "{theme.dark.app.shadow-4}"
        };
    }

    /// <summary>
    /// Kendo UI CSS custom properties paired with the semantic or token keys that feed them. Keys
    /// are emitted verbatim as property names. Values are resolved against the tokens merged with
    /// the semantic map. The unresolved template is also written to themes/base.telerik-map.json.
    /// </summary>
    private static Dictionary<string, string> BuildBaseTelerikMapTemplate()
    {
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["--kendo-color-primary"] = "{brand.primary}",
            ["--kendo-color-primary-hover"] = "{brand.primary-hover}",
            ["--kendo-color-primary-active"] = "{brand.primary-active}",
            ["--kendo-color-app-surface"] = "{app.background}",
            ["--kendo-color-base"] = "{semantic.surface}",
            ["--kendo-color-base-active"] = "{semantic.border}",
            ["--kendo-color-base-emphasis"] = "{semantic.border-strong}",
            ["--kendo-color-base-hover"] = "{semantic.surface-alt}",
            ["--kendo-color-base-on-surface"] = "{semantic.text}",
            ["--kendo-color-base-subtle"] = "{semantic.surface-alt}",
            ["--kendo-color-border"] = "{semantic.border}",
            ["--kendo-color-border-alt"] = "{semantic.border-strong}",
            ["--kendo-color-component"] = "{app.surface}",
            ["--kendo-color-component-border"] = "{semantic.border}",
            ["--kendo-color-component-text"] = "{semantic.text}",
            ["--kendo-color-on-base"] = "{semantic.text}",
            ["--kendo-color-on-app-surface"] = "{semantic.text}",
            ["--kendo-color-on-primary"] = "{semantic.text-inverse}",
            ["--kendo-color-surface"] = "{semantic.surface}",
            ["--kendo-color-surface-alt"] = "{semantic.surface-alt}",
            ["--kendo-color-subtle"] = "{semantic.muted}",
            ["--kendo-color-success"] = "{state.success}",
            ["--kendo-color-warning"] = "{state.warning}",
            ["--kendo-color-error"] = "{state.error}",
            ["--kendo-color-info"] = "{state.info}",
            ["--kendo-body-bg"] = "{app.background}",
            ["--kendo-body-text"] = "{semantic.text}",
            ["--kendo-component-bg"] = "{app.surface}",
            ["--kendo-component-border"] = "{semantic.border}",
            ["--kendo-component-text"] = "{semantic.text}",
            ["--kendo-grid-bg"] = "{component.table.background}",
            ["--kendo-grid-border"] = "{component.table.border}",
            ["--kendo-grid-header-bg"] = "{component.table.header.background}",
            ["--kendo-grid-header-text"] = "{component.table.header.text}",
            ["--kendo-grid-text"] = "{component.table.row.text}",
            ["--kendo-input-bg"] = "{component.input.background}",
            ["--kendo-input-border"] = "{component.input.border}",
            ["--kendo-input-text"] = "{component.input.text}",
            ["--kendo-popup-bg"] = "{app.surface}",
            ["--kendo-popup-border"] = "{semantic.border}",
            ["--kendo-popup-text"] = "{semantic.text}",
            ["--kendo-font-family"] = "{font.family}",
            ["--kendo-font-family-monospace"] = "{font.family.mono}",
            ["--kendo-font-size"] = "{font.sizes.body}",
            ["--kendo-font-size-sm"] = "{font.sizes.sm}",
            ["--kendo-font-size-lg"] = "{font.sizes.lg}",
            ["--kendo-line-height"] = "{line.heights.body}",
            ["--kendo-border-radius-sm"] = "{radius.sm}",
            ["--kendo-border-radius-md"] = "{radius.md}",
            ["--kendo-border-radius-lg"] = "{radius.lg}",
            ["--kendo-border-radius-xl"] = "{radius.xl}",
            ["--kendo-spacing-1"] = "{spacing.kendo.1}",
            ["--kendo-spacing-2"] = "{spacing.kendo.2}",
            ["--kendo-spacing-3"] = "{spacing.kendo.3}",
            ["--kendo-spacing-4"] = "{spacing.kendo.4}",
            ["--kendo-spacing-5"] = "{spacing.kendo.5}",
            ["--kendo-spacing-6"] = "{spacing.kendo.6}",
            ["--kendo-spacing-7"] = "{spacing.kendo.7}",
            ["--kendo-spacing-8"] = "{spacing.kendo.8}",
            ["--kendo-elevation-1"] = "{elevation.levels.1}",
            ["--kendo-elevation-2"] = "{elevation.levels.2}",
            ["--kendo-elevation-3"] = "{elevation.levels.3}",
            ["--kendo-elevation-4"] = "{elevation.levels.4}",
            ["--kendo-easing"] = "{motion.easing.standard}",
            ["--kendo-easing-in"] = "{motion.easing.enter}",
            ["--kendo-easing-out"] = "{motion.easing.exit}"
        };
    }

    /// <summary>
    /// Convenience overload that derives the dark maps itself. It passes already-resolved tokens to
    /// ResolveDarkThemeMaps, so only the token keys named in the dark override template take dark
    /// values. Other tokens that were built from those keys keep the values passed in, unlike the
    /// compile path, which starts from raw tokens.
    /// </summary>
    public static string EmitCompiledCss(
        IReadOnlyDictionary<string, string> resolvedTokens,
        IReadOnlyDictionary<string, string> resolvedSemantic,
        IReadOnlyDictionary<string, string> resolvedTelerik)
    {
        var resolvedDarkMaps = ResolveDarkThemeMaps(resolvedTokens);
        return EmitCompiledCss(
            resolvedTokens,
            resolvedSemantic,
            resolvedTelerik,
            resolvedDarkMaps.Tokens,
            resolvedDarkMaps.Semantic,
            resolvedDarkMaps.Telerik);
    }

    /// <summary>
    /// Writes two blocks with the same layout: light values on :root, and dark values on
    /// html[data-theme="dark"], which also sets color-scheme: dark. The dark selector has higher
    /// specificity than :root, so its values apply wherever the html element carries that
    /// attribute.
    /// </summary>
    public static string EmitCompiledCss(
        IReadOnlyDictionary<string, string> resolvedTokens,
        IReadOnlyDictionary<string, string> resolvedSemantic,
        IReadOnlyDictionary<string, string> resolvedTelerik,
        IReadOnlyDictionary<string, string> resolvedDarkTokens,
        IReadOnlyDictionary<string, string> resolvedDarkSemantic,
        IReadOnlyDictionary<string, string> resolvedDarkTelerik)
    {
        var sb = new StringBuilder();
        sb.AppendLine(":root {");
        EmitCssVariableBlock(sb, resolvedTokens, resolvedSemantic, resolvedTelerik);
        sb.AppendLine("}");
        sb.AppendLine();
        sb.AppendLine("html[data-theme=\"dark\"] {");
        sb.AppendLine("  color-scheme: dark;");
        EmitCssVariableBlock(sb, resolvedDarkTokens, resolvedDarkSemantic, resolvedDarkTelerik);
        sb.AppendLine("}");
        return sb.ToString();
    }

    /// <summary>
    /// Emits four groups in this order: every token as --core-token-*, every semantic entry as
    /// --core-semantic-*, the fixed compatibility aliases, and then the Kendo properties. The three
    /// maps are sorted case-insensitively, so equal input always produces identical text and
    /// WriteTextIfChanged can skip the rewrite. Values are written exactly as they are, with no
    /// escaping.
    /// </summary>
    private static void EmitCssVariableBlock(
        StringBuilder sb,
        IReadOnlyDictionary<string, string> resolvedTokens,
        IReadOnlyDictionary<string, string> resolvedSemantic,
        IReadOnlyDictionary<string, string> resolvedTelerik)
    {
        foreach (var pair in resolvedTokens.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase))
        {
            // Example: font.sizes.h1 becomes --core-token-font-sizes-h1. Different keys can map to
            // the same name (a.b and a_b both give a-b); both lines are written, and in CSS the
            // later one takes effect.
            var cssName = $"--core-token-{ToCssToken(pair.Key)}";
            sb.AppendLine($"  {cssName}: {pair.Value};");
        }

        foreach (var pair in resolvedSemantic.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase))
        {
            var cssName = $"--core-semantic-{ToCssToken(pair.Key)}";
            sb.AppendLine($"  {cssName}: {pair.Value};");
        }

        EmitCompatibilityAliases(sb, resolvedTokens, resolvedSemantic);

        foreach (var pair in resolvedTelerik.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase))
        {
            // A property whose value is only var() of itself would be a cyclic custom property,
            // which is invalid in CSS, so the line is left out.
            if (IsDirectSelfReference(pair.Key, pair.Value))
            {
                continue;
            }

            sb.AppendLine($"  {pair.Key}: {pair.Value};");
        }
    }

    /// <summary>
    /// True only when the value has the exact form var(name) and name equals the property, ignoring
    /// case and surrounding spaces. A value such as var(--x, fallback), or any other text, returns
    /// false.
    /// </summary>
    private static bool IsDirectSelfReference(string propertyName, string value)
    {
        var trimmed = value.Trim();
        if (!trimmed.StartsWith("var(", StringComparison.OrdinalIgnoreCase) || !trimmed.EndsWith(')'))
        {
            return false;
        }

        // Strips the leading var( and the trailing ), so " var( --kendo-color-primary ) " gives
        // --kendo-color-primary.
        var content = trimmed[4..^1].Trim();
        return string.Equals(propertyName, content, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Writes extra variable names that carry the same values as semantic or token entries, in a
    /// fixed order. Values are copied literally, not as var() references, so each alias holds the
    /// resolved value of its own block. An alias whose key is absent is not written.
    /// </summary>
    private static void EmitCompatibilityAliases(
        StringBuilder sb,
        IReadOnlyDictionary<string, string> tokens,
        IReadOnlyDictionary<string, string> semantic)
    {
        EmitAlias(sb, "--brand-primary", semantic, "brand.primary");
        EmitAlias(sb, "--brand-primary-hover", semantic, "brand.primary-hover");
        EmitAlias(sb, "--brand-primary-active", semantic, "brand.primary-active");
        EmitAlias(sb, "--brand-accent", semantic, "brand.accent");
        EmitAlias(sb, "--color-primary", semantic, "brand.primary");
        EmitAlias(sb, "--color-secondary", semantic, "semantic.text-secondary");
        EmitAlias(sb, "--color-accent", semantic, "brand.accent");
        // Semantic maps built by ResolveThemeMaps always contain every template key, app.*
        // included, so the second key only applies when a caller passes a semantic map without the
        // first.
        EmitAliasFirst(sb, "--color-background", semantic, "app.background", "semantic.surface");
        EmitAlias(sb, "--color-surface", semantic, "semantic.surface");
        EmitAlias(sb, "--color-panel", semantic, "semantic.surface-alt");
        EmitAlias(sb, "--color-text-primary", semantic, "semantic.text");
        EmitAlias(sb, "--color-text-secondary", semantic, "semantic.text-secondary");
        EmitAlias(sb, "--color-text-muted", semantic, "semantic.muted");
        EmitAlias(sb, "--color-border", semantic, "semantic.border");
        EmitAlias(sb, "--color-divider", semantic, "semantic.border-strong");

        EmitAlias(sb, "--text-primary", semantic, "semantic.text");
        EmitAlias(sb, "--text-secondary", semantic, "semantic.text-secondary");
        EmitAlias(sb, "--surface", semantic, "semantic.surface");
        EmitAlias(sb, "--surface-panel", semantic, "semantic.surface-alt");
        EmitAlias(sb, "--surface-appbar", semantic, "semantic.surface");
        EmitAlias(sb, "--surface-border", semantic, "semantic.border");

        EmitAlias(sb, "--semantic-surface", semantic, "semantic.surface");
        EmitAlias(sb, "--semantic-surface-alt", semantic, "semantic.surface-alt");
        EmitAlias(sb, "--semantic-border", semantic, "semantic.border");
        EmitAlias(sb, "--semantic-border-strong", semantic, "semantic.border-strong");
        EmitAlias(sb, "--semantic-text", semantic, "semantic.text");
        EmitAlias(sb, "--semantic-text-secondary", semantic, "semantic.text-secondary");
        EmitAlias(sb, "--semantic-text-inverse", semantic, "semantic.text-inverse");
        EmitAlias(sb, "--semantic-muted", semantic, "semantic.muted");
        EmitAlias(sb, "--semantic-focus-ring-color", semantic, "semantic.focus-ring-color");
        EmitAlias(sb, "--semantic-focus-ring-width", semantic, "semantic.focus-ring-width");

        EmitAliasFirst(sb, "--cds-surface-page", semantic, "app.background", "semantic.surface-alt");
        EmitAliasFirst(sb, "--cds-surface-card", semantic, "app.surface", "semantic.surface");
        EmitAliasFirst(sb, "--cds-surface-toolbar", semantic, "app.panel", "semantic.surface-alt");
        EmitAliasFirst(sb, "--cds-surface-status", semantic, "app.panel", "semantic.surface-alt");
        EmitAliasFirst(sb, "--cds-border-default", semantic, "app.border", "semantic.border");
        EmitAliasFirst(sb, "--cds-text-primary", semantic, "app.text.primary", "semantic.text");
        EmitAliasFirst(sb, "--cds-text-secondary", semantic, "app.text.muted", "semantic.muted");

        EmitAliasFirst(sb, "--portal-public-surface", semantic, "app.background", "semantic.surface");
        EmitAliasFirst(sb, "--portal-surface", semantic, "app.surface", "semantic.surface");
        EmitAliasFirst(sb, "--portal-soft-surface", semantic, "app.panel", "semantic.surface-alt");
        EmitAlias(sb, "--portal-input-surface", tokens, "component.input.background");
        EmitAlias(sb, "--portal-input-border", tokens, "component.input.border");
        EmitAliasFirst(sb, "--portal-ink", semantic, "app.text.primary", "semantic.text");
        EmitAliasFirst(sb, "--portal-muted", semantic, "app.text.muted", "semantic.muted");
        EmitAliasFirst(sb, "--portal-border", semantic, "app.border", "semantic.border");
        EmitAlias(sb, "--portal-primary", semantic, "brand.primary");
        EmitAlias(sb, "--portal-primary-strong", semantic, "brand.primary-active");
        EmitAlias(sb, "--portal-brand-accent", semantic, "brand.accent");
        EmitAlias(sb, "--portal-on-primary", semantic, "semantic.text-inverse");
        EmitAlias(sb, "--portal-focus-ring", semantic, "semantic.focus-ring-color");
        EmitAlias(sb, "--portal-card-shadow", tokens, "elevation.levels.2");
        EmitAlias(sb, "--portal-alert-danger-surface", semantic, "alert.error.surface");
        EmitAlias(sb, "--portal-alert-danger-border", semantic, "alert.error.border");
        EmitAlias(sb, "--portal-alert-danger-text", semantic, "alert.error.text");
        EmitAlias(sb, "--portal-alert-info-surface", semantic, "alert.info.surface");
        EmitAlias(sb, "--portal-alert-info-border", semantic, "alert.info.border");
        EmitAlias(sb, "--portal-alert-info-text", semantic, "alert.info.text");
        EmitAlias(sb, "--portal-alert-success-surface", semantic, "alert.success.surface");
        EmitAlias(sb, "--portal-alert-success-border", semantic, "alert.success.border");
        EmitAlias(sb, "--portal-alert-success-text", semantic, "alert.success.text");
        EmitAlias(sb, "--portal-alert-warning-surface", semantic, "alert.warning.surface");
        EmitAlias(sb, "--portal-alert-warning-border", semantic, "alert.warning.border");
        EmitAlias(sb, "--portal-alert-warning-text", semantic, "alert.warning.text");

        EmitAlias(sb, "--font-family-base", tokens, "font.family");
        EmitAlias(sb, "--font-family-mono", tokens, "font.family.mono");
        EmitAlias(sb, "--font-size-sm", tokens, "font.sizes.sm");
        EmitAlias(sb, "--font-size-md", tokens, "font.sizes.body");
        EmitAlias(sb, "--font-size-lg", tokens, "font.sizes.lg");
        EmitAlias(sb, "--font-size-xl", tokens, "font.sizes.xl");
        EmitAlias(sb, "--line-height-normal", tokens, "line.heights.body");

        EmitAlias(sb, "--radius-sm", tokens, "radius.sm");
        EmitAlias(sb, "--radius-md", tokens, "radius.md");
        EmitAlias(sb, "--radius-lg", tokens, "radius.lg");
        EmitAlias(sb, "--radius-xl", tokens, "radius.xl");

        EmitAlias(sb, "--elevation-1", tokens, "elevation.levels.1");
        EmitAlias(sb, "--elevation-2", tokens, "elevation.levels.2");
        EmitAlias(sb, "--elevation-3", tokens, "elevation.levels.3");
        EmitAlias(sb, "--elevation-4", tokens, "elevation.levels.4");
        EmitAlias(sb, "--shadow-1", tokens, "elevation.levels.1");
        EmitAlias(sb, "--shadow-2", tokens, "elevation.levels.2");
        EmitAlias(sb, "--shadow-3", tokens, "elevation.levels.3");
        EmitAlias(sb, "--shadow-4", tokens, "elevation.levels.4");

        EmitAlias(sb, "--spacing-xs", tokens, "spacing.kendo.1");
        EmitAlias(sb, "--spacing-sm", tokens, "spacing.kendo.2");
        EmitAlias(sb, "--spacing-md", tokens, "spacing.kendo.3");
        EmitAlias(sb, "--spacing-lg", tokens, "spacing.kendo.4");
        EmitAlias(sb, "--spacing-xl", tokens, "spacing.kendo.6");

        // These aliases reuse the same spacing.kendo steps as --spacing-xs through --spacing-xl
        // above.
        EmitAlias(sb, "--spacing-4", tokens, "spacing.kendo.1");
        EmitAlias(sb, "--spacing-8", tokens, "spacing.kendo.2");
        EmitAlias(sb, "--spacing-12", tokens, "spacing.kendo.3");
        EmitAlias(sb, "--spacing-16", tokens, "spacing.kendo.4");
        EmitAlias(sb, "--spacing-24", tokens, "spacing.kendo.6");

        // If the layout keys are missing, these two aliases are simply not written.
        EmitAlias(sb, "--appbar-height", tokens, "layout.semantic.layout.navigation.appbar-height");
        EmitAlias(sb, "--drawer-width", tokens, "layout.semantic.layout.navigation.sidebar-width");

        EmitAlias(sb, "--state-success", semantic, "state.success");
        EmitAlias(sb, "--state-warning", semantic, "state.warning");
        EmitAlias(sb, "--state-error", semantic, "state.error");
        EmitAlias(sb, "--state-info", semantic, "state.info");
    }

    /// <summary>
    /// Writes one alias line when the key exists. Otherwise nothing is written, and the variable
    /// stays undefined in that block.
    /// </summary>
    private static void EmitAlias(
        StringBuilder sb,
        string alias,
        IReadOnlyDictionary<string, string> map,
        string key)
    {
        if (map.TryGetValue(key, out var value))
        {
            sb.AppendLine($"  {alias}: {value};");
        }
    }

    /// <summary>
    /// Writes the alias from the first of the keys that is present in the map, then stops; if none
    /// is present, nothing is written.
    /// </summary>
    private static void EmitAliasFirst(
        StringBuilder sb,
        string alias,
        IReadOnlyDictionary<string, string> map,
        params string[] keys)
    {
        foreach (var key in keys)
        {
            if (map.TryGetValue(key, out var value))
            {
                sb.AppendLine($"  {alias}: {value};");
                return;
            }
        }
    }

    /// <summary>
    /// Copies every resolved token under the semantic., brand., component., state. or alert.
    /// prefixes into the semantic map, replacing template results of the same name. This is how
    /// component.* values reach the --core-semantic-* output. LoadCanonicalTokenMap also keeps the
    /// unprefixed keys from the spacing, radius, elevation, motion and layout files, so any of
    /// those that start with one of these prefixes are copied as well.
    /// </summary>
    private static void SurfaceDirectThemeTokens(
        IReadOnlyDictionary<string, string> resolvedTokens,
        Dictionary<string, string> resolvedSemantic)
    {
        const string semanticPrefix = "semantic.";
        const string brandPrefix = "brand.";
        const string componentPrefix = "component.";
        const string statePrefix = "state.";
        const string alertPrefix = "alert.";

        foreach (var pair in resolvedTokens)
        {
            if (pair.Key.StartsWith(semanticPrefix, StringComparison.OrdinalIgnoreCase)
                || pair.Key.StartsWith(brandPrefix, StringComparison.OrdinalIgnoreCase)
                || pair.Key.StartsWith(componentPrefix, StringComparison.OrdinalIgnoreCase)
                || pair.Key.StartsWith(statePrefix, StringComparison.OrdinalIgnoreCase)
                || pair.Key.StartsWith(alertPrefix, StringComparison.OrdinalIgnoreCase))
            {
                resolvedSemantic[pair.Key] = pair.Value;
            }
        }
    }

    /// <summary>
    /// Turns dots and underscores into hyphens and lowercases the result, leaving other characters
    /// as they are; Type.H1_Size becomes type-h1-size.
    /// </summary>
    private static string ToCssToken(string key)
    {
        return key
            .Replace('.', '-')
            .Replace('_', '-')
            .ToLowerInvariant();
    }

    /// <summary>
    /// Uses System.Text.Json defaults plus indentation, so property names keep their C# casing. A
    /// trailing newline is added before the change check.
    /// </summary>
    private static void WriteJson<T>(string path, T value)
    {
        var json = JsonSerializer.Serialize(value, new JsonSerializerOptions
        {
            WriteIndented = true
        });

        WriteTextIfChanged(path, json + Environment.NewLine);
    }

    /// <summary>
    /// Skips the write when the file already holds exactly this text, compared ordinally, so an
    /// unchanged build leaves the file and its modification time alone. Any difference, including
    /// line endings, causes a full rewrite.
    /// </summary>
    private static void WriteTextIfChanged(string path, string content)
    {
        if (File.Exists(path) && string.Equals(File.ReadAllText(path), content, StringComparison.Ordinal))
        {
            return;
        }

        File.WriteAllText(path, content);
    }

    /// <summary>
    /// Returns a new case-insensitive map holding every entry of left, overwritten by right where
    /// the keys are equal. Neither input is changed.
    /// </summary>
    private static Dictionary<string, string> MergeMaps(
        IReadOnlyDictionary<string, string> left,
        IReadOnlyDictionary<string, string> right)
    {
        var merged = new Dictionary<string, string>(left, StringComparer.OrdinalIgnoreCase);
        foreach (var pair in right)
        {
            merged[pair.Key] = pair.Value;
        }

        return merged;
    }

    /// <summary>
    /// Recursive strict resolver behind ResolveAll. A key already in resolved is returned from the
    /// cache. A key already on the chain is a cycle and throws, and a key absent from all also
    /// throws. Otherwise each {ref} in the raw value, first brace first, is replaced by its own
    /// recursive resolution, up to 64 replacements. Example: a="{b} solid" and b="1px" give a="1px
    /// solid" and cache both; with b="{a}", resolving a throws a circular-reference error.
    /// </summary>
    private static string ResolveKey(
        string key,
        IReadOnlyDictionary<string, string> all,
        IDictionary<string, string> resolved,
        ISet<string> chain)
    {
        if (resolved.TryGetValue(key, out var alreadyResolved))
        {
            return alreadyResolved;
        }

        if (chain.Contains(key))
        {
            throw new InvalidOperationException($"Circular token reference detected: {string.Join(" -> ", chain)} -> {key}");
        }

        if (!all.TryGetValue(key, out var raw))
        {
            // The tripled braces print the key wrapped in literal braces, for example Missing
            // token reference '{brand.primary}'.
            throw new InvalidOperationException($"Missing token reference '{{{key}}}'.");
        }

        // Added before expanding, so any reference that leads back to this key is caught as a
        // cycle.
        chain.Add(key);

        var output = raw;
        for (var depth = 0; output.Contains('{') && depth < 64; depth++)
        {
            var start = output.IndexOf('{');
            if (start < 0)
            {
                break;
            }

            var end = output.IndexOf('}', start + 1);
            // An unmatched brace stops expansion, and the rest of the value is kept as plain text.
            if (end < 0)
            {
                break;
            }

            var referenceKey = output.Substring(start + 1, end - start - 1);
            var replacement = ResolveKey(referenceKey, all, resolved, chain);
            output = output[..start] + replacement + output[(end + 1)..];
        }

        // The key leaves the chain and enters the cache together, so later lookups of this key are
        // served from the cache.
        chain.Remove(key);
        resolved[key] = output;
        return output;
    }

    /// <summary>
    /// Turns nested JSON into dotted keys. Object properties are joined with '.' and array items
    /// use their index, so {"a":{"b":["x","y"]}} gives a.b.0 and a.b.1. Strings keep their text,
    /// numbers keep their source text (1.50 stays 1.50), and booleans become true or false. JSON
    /// null throws. A repeated key overwrites the earlier one.
    /// </summary>
    private static void FlattenJsonElement(
        JsonElement element,
        string prefix,
        Dictionary<string, string> output)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                foreach (var property in element.EnumerateObject())
                {
                    // Only an empty prefix, at the root object, skips the dot. Array items have no
                    // such check, so a root-level array would produce keys like .0.
                    var key = string.IsNullOrWhiteSpace(prefix)
                        ? property.Name
                        : $"{prefix}.{property.Name}";
                    FlattenJsonElement(property.Value, key, output);
                }

                break;
            case JsonValueKind.Array:
                var index = 0;
                foreach (var item in element.EnumerateArray())
                {
                    FlattenJsonElement(item, $"{prefix}.{index}", output);
                    index++;
                }

                break;
            case JsonValueKind.String:
                output[prefix] = element.GetString() ?? string.Empty;
                break;
            case JsonValueKind.Number:
                output[prefix] = element.GetRawText();
                break;
            case JsonValueKind.True:
            case JsonValueKind.False:
                output[prefix] = element.GetBoolean() ? "true" : "false";
                break;
            default:
                throw new InvalidOperationException(
                    $"Unsupported token element kind '{element.ValueKind}' for key '{prefix}'.");
        }
    }

    /// <summary>
    /// Returns the prefix for a file's keys. It is empty for the color.*, component.* and
    /// typography files, whose keys are used as written, and it is the stem itself, such as spacing
    /// or layout, for the rest.
    /// </summary>
    private static string ResolveNamespacePrefix(string fileStem)
    {
        if (fileStem.StartsWith("color.", StringComparison.OrdinalIgnoreCase)
            || fileStem.StartsWith("component.", StringComparison.OrdinalIgnoreCase)
            || string.Equals(fileStem, "typography", StringComparison.OrdinalIgnoreCase))
        {
            return string.Empty;
        }

        return fileStem;
    }

    /// <summary>
    /// Strict form of TryResolveCorePresentationRoot, for callers that already hold the repo root.
    /// </summary>
    private static string ResolveCorePresentationRootFromRepoRoot(string repoRoot)
    {
        if (TryResolveCorePresentationRoot(repoRoot, out var corePresentationRoot))
        {
            return corePresentationRoot;
        }

        throw new DirectoryNotFoundException(
            $"Could not locate Core.Presentation root under repo root '{repoRoot}'.");
    }

    /// <summary>
    /// Checks four layouts under the given root in a fixed order: Core/Presentation,
    /// _src/Core.Presentation, Core/_src/Core.Presentation, then Core/src/Core.Presentation. It
    /// returns the first whose folder exists and contains tokens/color.core-gray.json, so a folder
    /// with the right name but no sentinel file is not accepted. On failure the out value is the
    /// empty string.
    /// </summary>
    private static bool TryResolveCorePresentationRoot(string repoRoot, out string corePresentationRoot)
    {
        var monorepoCandidate = Path.Combine(repoRoot, "Core", "Presentation");
        var monorepoSentinel = Path.Combine(monorepoCandidate, "tokens", "color.core-gray.json");
        if (Directory.Exists(monorepoCandidate) && File.Exists(monorepoSentinel))
        {
            corePresentationRoot = monorepoCandidate;
            return true;
        }

        var tier1BootstrapCandidate = Path.Combine(repoRoot, "_src", "Core.Presentation");
        var tier1BootstrapSentinel = Path.Combine(tier1BootstrapCandidate, "tokens", "color.core-gray.json");
        if (Directory.Exists(tier1BootstrapCandidate) && File.Exists(tier1BootstrapSentinel))
        {
            corePresentationRoot = tier1BootstrapCandidate;
            return true;
        }

        var tier3BootstrapCandidate = Path.Combine(repoRoot, "Core", "_src", "Core.Presentation");
        var tier3BootstrapSentinel = Path.Combine(tier3BootstrapCandidate, "tokens", "color.core-gray.json");
        if (Directory.Exists(tier3BootstrapCandidate) && File.Exists(tier3BootstrapSentinel))
        {
            corePresentationRoot = tier3BootstrapCandidate;
            return true;
        }

        var tier3Candidate = Path.Combine(repoRoot, "Core", "src", "Core.Presentation");
        var tier3Sentinel = Path.Combine(tier3Candidate, "tokens", "color.core-gray.json");
        if (Directory.Exists(tier3Candidate) && File.Exists(tier3Sentinel))
        {
            corePresentationRoot = tier3Candidate;
            return true;
        }

        corePresentationRoot = string.Empty;
        return false;
    }}
