/*
 * Fixes the order of the home screen tabs and derives each tab's test id, so Orders becomes
 * "tab-orders".
 */
namespace PelneVex;

/// <summary>Порядок вкладок главного экрана и их test-id.</summary>
public static class CourierHomeTabs
{
    public static IReadOnlyList<CourierHomeTab> All { get; } =
        [CourierHomeTab.Orders, CourierHomeTab.Map, CourierHomeTab.Shift, CourierHomeTab.Settings];

    public static string TestId(CourierHomeTab tab) => "tab-" + tab.ToString().ToLowerInvariant();
}
