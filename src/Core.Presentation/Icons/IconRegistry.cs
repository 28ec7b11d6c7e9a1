namespace Core.Presentation.Icons;

/// <summary>
/// Canonical list of application icon names. Every icon any Core UI references must appear
/// here; other platform layers resolve these same names to their native icon assets.
/// </summary>
public static class IconRegistry
{
    public const string Add = "add";
    public const string Edit = "edit";
    public const string Delete = "delete";
    public const string Search = "search";
    public const string Filter = "filter";
    public const string Refresh = "refresh";
    public const string Info = "info";
    public const string Warning = "warning";
    public const string Error = "error";
    public const string Settings = "settings";

    /// <summary>
    /// Every constant above must also be listed here, in declaration order. Nothing builds this
    /// list automatically, so a constant added only above is missing from All.
    /// </summary>
    public static IReadOnlyList<string> All { get; } =
    [
        Add,
        Edit,
        Delete,
        Search,
        Filter,
        Refresh,
        Info,
        Warning,
        Error,
        Settings
    ];
}
