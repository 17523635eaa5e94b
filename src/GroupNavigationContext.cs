/// <summary>
/// Whether the groups screen is in its management view; that view sets it, and the overlay then
/// leaves out its own open button.
/// </summary>
public static class GroupNavigationContext
{
    public static bool IsManagement { get; set; }
}
