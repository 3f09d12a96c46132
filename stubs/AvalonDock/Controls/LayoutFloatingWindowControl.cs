// Plain stand-in for the AvalonDock docking library: floating windows. The stand-in never floats a
// pane, so none of these is ever created (DockingManager.FloatingWindows is empty).
using System.Windows;
using AvalonDock.Layout;

namespace AvalonDock.Controls
{
    public abstract class LayoutFloatingWindowControl : Window
    {
    }

    public class LayoutAnchorableFloatingWindowControl : LayoutFloatingWindowControl
    {
        public LayoutItem SingleContentLayoutItem { get; }
    }

    public class LayoutItem
    {
        public LayoutContent LayoutElement { get; }
    }
}
