// Plain stand-in for the AvalonDock docking library: no real docking, the layout model is shown as
// nested grids of tab controls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using AvalonDock.Controls;
using AvalonDock.Layout;

namespace AvalonDock
{
    /// <summary>
    /// Shows its Layout as one LayoutPanelControl built from the root panel; there are no floating
    /// windows.
    /// </summary>
    [ContentProperty("Layout")]
    public class DockingManager : Control
    {
        private LayoutRoot layout;

        /// <summary>
        /// The visual tree is built once the manager is initialized, i.e. after XAML has filled
        /// the whole layout.
        /// </summary>
        public LayoutRoot Layout
        {
            get { return layout; }
            set
            {
                layout = value;
                if (IsInitialized)
                    BuildTree();
            }
        }

        public LayoutPanelControl LayoutRootPanel { get; private set; }

        public IEnumerable<LayoutFloatingWindowControl> FloatingWindows
        {
            get { return new LayoutFloatingWindowControl[0]; }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (layout != null)
                BuildTree();
        }

        private void BuildTree()
        {
            if (LayoutRootPanel != null)
                RemoveVisualChild(LayoutRootPanel);

            LayoutRootPanel = new LayoutPanelControl(layout.RootPanel);
            AddVisualChild(LayoutRootPanel);
            InvalidateMeasure();
        }

        protected override int VisualChildrenCount
        {
            get { return LayoutRootPanel == null ? 0 : 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return LayoutRootPanel;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (LayoutRootPanel == null)
                return new Size();

            LayoutRootPanel.Measure(constraint);
            return LayoutRootPanel.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (LayoutRootPanel != null)
                LayoutRootPanel.Arrange(new Rect(arrangeBounds));

            return arrangeBounds;
        }
    }
}
