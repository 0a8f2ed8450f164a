// Stand-in for the maker's Garvora.UI.Navigation (WPF): a tab strip over one content area.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Garvora.UI.Controls;

namespace Garvora.UI.Navigation;

/// <param name="Key">The tab's stable key (e.g. "orders"), independent of its label's language.</param>
public sealed record NavItem(string TestId, string Label, string Key);

/// <summary>Tabs (<see cref="Items"/>) above the content; the owner swaps Content when the selection changes.</summary>
public sealed class NavigationShell : ChromeControl
{
    readonly DockPanel _root = new();
    readonly StackPanel _strip = new() { Orientation = Orientation.Horizontal, Margin = new(12, 0, 12, 4) };

    public NavigationShell()
    {
        AutomationProperties.SetName(_strip, "Tabs");
        DockPanel.SetDock(_strip, Dock.Top);
        _root.Children.Add(_strip);
        _root.Children.Add(ContentHost());
        Items.CollectionChanged += (_, _) => Rebuild();
    }

    public override UIElement Chrome => _root;

    public ObservableCollection<NavItem> Items { get; } = [];

    public NavItem? SelectedItem { get; private set; }

    public event EventHandler<(NavItem? Old, NavItem? New)>? SelectionChanged;

    public void Select(string testId)
    {
        var next = Items.FirstOrDefault(i => i.TestId == testId);
        if (next is null || next == SelectedItem) return;
        var old = SelectedItem;
        SelectedItem = next;
        foreach (var tab in _strip.Children.OfType<ToggleButton>())
            tab.IsChecked = ReferenceEquals(tab.Tag, next);
        SelectionChanged?.Invoke(this, (old, next));
    }

    void Rebuild()
    {
        _strip.Children.Clear();
        foreach (var item in Items)
        {
            var tab = new ToggleButton
            {
                Content = item.Label,
                Tag = item,
                IsChecked = item == SelectedItem,
                MinHeight = 40,
                MinWidth = 96,
                Padding = new(14, 4, 14, 4),
                Margin = new(0, 0, 4, 0),
            };
            tab.Click += (_, _) =>
            {
                tab.IsChecked = item == SelectedItem;
                Select(item.TestId);
            };
            AutomationProperties.SetName(tab, item.Label);
            _strip.Children.Add(tab.TestId(item.TestId));
        }
    }
}
