/*
 * Startup for an example host that finds the library's source folder from the content root,
 * compiles the theme artifacts there, and registers the loaded theme provider and an icon loader
 * as singletons before serving interactive server components.
 */
using Core.Presentation;
using Core.Presentation.Example.Components;
using Core.Presentation.Icons;
using Core.Presentation.Theme;

var builder = WebApplication.CreateBuilder(args);

var sourceRoot = Path.GetFullPath(Path.Combine(builder.Environment.ContentRootPath, "..", "..", "src"));
var themeDirectory = Path.Combine(sourceRoot, "Core", "Presentation", "wwwroot", "theme");
// This must run before CoreThemeLoader.Load, which reads the compiled tokens.json it produces.
ThemeEmitter.EnsureCompiledArtifacts(themeDirectory);

builder.Services.AddSingleton<ICoreThemeProvider>(CoreThemeLoader.Load(themeDirectory));
builder.Services.AddSingleton(new IconLoader(Path.Combine(sourceRoot, "Core.Presentation", "Icons")));
builder.Services.AddRazorComponents().AddInteractiveServerComponents();

var app = builder.Build();
// This can only run after Build, because app.Services exists only from then on.
DependencyHelper.Initialize(app.Services);

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
