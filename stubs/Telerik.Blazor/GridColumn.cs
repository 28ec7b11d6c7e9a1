// Stand-in for Telerik UI for Blazor's GridColumn: a column that registers itself with its grid.
using Microsoft.AspNetCore.Components;

namespace Telerik.Blazor.Components;

public sealed class GridColumn : ComponentBase
{
    [CascadingParameter]
    private Action<GridColumn>? Register { get; set; }

    [Parameter]
    public string Field { get; set; } = string.Empty;

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string? Width { get; set; }

    protected override void OnInitialized() => Register?.Invoke(this);

    /// <summary>
    /// Field is read as one public property here, so a dotted path gives null, unlike Telerik,
    /// which follows nested properties.
    /// </summary>
    internal object? ValueOf(object? item) => item?.GetType().GetProperty(Field)?.GetValue(item);
}
