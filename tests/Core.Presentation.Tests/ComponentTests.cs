/*
 * Renders the presentation components with bUnit against a theme provider built from the temporary
 * compiled theme, then checks their markup, the inline styles they take from the theme, and the
 * collapse behaviour driven by clicks. The constructor registers the provider before any test
 * renders, and xUnit disposes the context after each test through IDisposable. The last test
 * checks DependencyHelper lookups on a separate service provider.
 */
using Bunit;
using Core.Presentation.Components;
using Core.Presentation.Theme;
using Microsoft.Extensions.DependencyInjection;

namespace Core.Presentation.Tests;

public sealed class ComponentTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own context, services and
    /// rendered components.
    /// </summary>
    private readonly BunitContext context = new();

    /// <summary>
    /// Registered before any Render call; the theme values asserted below, such as the card
    /// background "#FFFFFF", come from this provider.
    /// </summary>
    public ComponentTests() =>
        context.Services.AddSingleton<ICoreThemeProvider>(CoreThemeLoader.Load(TestTheme.ThemeDirectory));

    public void Dispose() => context.Dispose();

    [Fact]
    public void Card_ShowsHeaderAndFooterOnlyWhenGivenAndTakesTheThemeCardValues()
    {
        var full = context.Render<Card>(p => p
            .Add(c => c.Title, "Report")
            .Add(c => c.ActionLabel, "Open")
            .AddChildContent("Body"));
        // With neither Title nor ActionLabel set, the card must render no header and no footer
        // element at all.
        var bare = context.Render<Card>(p => p.AddChildContent("Body"));

        Assert.Equal("Report", full.Find("header").TextContent.Trim());
        Assert.Equal("Open", full.Find("footer button").TextContent.Trim());
        Assert.Empty(bare.FindAll("header"));
        Assert.Empty(bare.FindAll("footer"));
        // Only a prefix is compared, so the box-shadow value may continue past "0 1px 2px".
        Assert.StartsWith(
            "background:#FFFFFF;border:1px solid #E9ECEF;border-radius:8px;box-shadow:0 1px 2px",
            bare.Find("section").GetAttribute("style"));
    }

    [Fact]
    public void List_RendersARowPerItemThroughTheGrid()
    {
        var cut = context.Render<List>(p => p.Add(c => c.Items,
        [
            new List.ListItem("Order 1", "Customer A", "Open"),
            new List.ListItem("Order 2", "Customer B", "Shipped")
        ]));

        // The header cells follow the column order Title, Detail, Status.
        Assert.Equal(["Title", "Detail", "Status"], cut.FindAll("th").Select(th => th.TextContent.Trim()));
        // Each row's cell texts are joined with "|", so one string checks both cell order and
        // content, e.g. "Order 1|Customer A|Open".
        Assert.Equal(
            ["Order 1|Customer A|Open", "Order 2|Customer B|Shipped"],
            cut.FindAll("tbody tr").Select(tr => string.Join("|", tr.Children.Select(td => td.TextContent))));
    }

    [Fact]
    public void Metric_ShowsTheHintOnlyWhenGiven()
    {
        var withHint = context.Render<Metric>(p => p.Add(c => c.Hint, "+12%"));
        var withoutHint = context.Render<Metric>();

        Assert.Contains("+12%", withHint.Markup);
        // "div > div" matches every div whose parent is a div; the hint adds one such element,
        // giving 3 instead of 2.
        Assert.Equal(3, withHint.FindAll("div > div").Count);
        Assert.Equal(2, withoutHint.FindAll("div > div").Count);
    }

    [Fact]
    public void Panel_ButtonCollapsesAndExpandsTheBody()
    {
        var cut = context.Render<Panel>(p => p.AddChildContent("<p>Notes</p>"));

        // The body starts expanded, so the first click removes the paragraph and relabels the
        // button "Expand", and the second click restores both.
        cut.Find("button").Click();
        Assert.Empty(cut.FindAll("p"));
        Assert.Equal("Expand", cut.Find("button").TextContent.Trim());

        cut.Find("button").Click();
        Assert.Single(cut.FindAll("p"));
        Assert.Equal("Collapse", cut.Find("button").TextContent.Trim());
    }

    [Fact]
    public void Timeline_GivesEachStateItsNodeColour()
    {
        var cut = context.Render<Timeline>(p => p.Add(c => c.Items,
        [
            new Timeline.TimelineItem("Build", "Active"),
            new Timeline.TimelineItem("Plan", "Completed"),
            new Timeline.TimelineItem("Deploy", "Failed"),
            new Timeline.TimelineItem("Review", "Pending")
        ]));

        // Nodes are picked by their style prefix "width:12px", and each colour is the text between
        // "background:" and the next ";", in item order: Active, Completed, Failed, Pending.
        var nodes = cut.FindAll("div[style^='width:12px']").Select(node => node.GetAttribute("style"));
        Assert.Equal(
            ["#2563EB", "#16A34A", "#DC2626", "#495057"],
            nodes.Select(style => style!.Split("background:")[1].Split(';')[0]));
    }

    [Fact]
    public void DependencyHelper_GetsRegisteredServicesAndNamesMissingOnes()
    {
        var provider = CoreThemeLoader.Load(TestTheme.ThemeDirectory);
        // AddSingleton(provider) registers the instance under its concrete type only, so
        // Get<CoreThemeProvider> succeeds while Get<ICoreThemeProvider> throws with the full
        // interface name in its message.
        DependencyHelper.Initialize(new ServiceCollection().AddSingleton(provider).BuildServiceProvider());

        Assert.Same(provider, DependencyHelper.Get<CoreThemeProvider>());
        var missing = Assert.Throws<InvalidOperationException>(() => DependencyHelper.Get<ICoreThemeProvider>());
        Assert.Contains("Core.Presentation.Theme.ICoreThemeProvider", missing.Message);
    }
}
