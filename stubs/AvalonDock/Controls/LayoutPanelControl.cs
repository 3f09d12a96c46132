// Plain stand-in for the AvalonDock docking library: the controls built from the layout model.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AvalonDock.Layout;

namespace AvalonDock.Controls
{
    /// <summary>
    /// A grid with one column (horizontal) or one row (vertical) per child of the panel.
    /// </summary>
    public class LayoutPanelControl : Grid
    {
        internal LayoutPanelControl(LayoutPanel model)
        {
            for (int i = 0; i < model.Children.Count; i++)
            {
                UIElement child = CreateControl(model.Children[i]);

                if (model.Orientation == Orientation.Horizontal)
                {
                    // Every column gets the default star width and no splitters are added between
                    // children here, unlike AvalonDock, which sizes each column from the child's
                    // DockWidth and puts resizer controls between children.
                    ColumnDefinitions.Add(new ColumnDefinition());
                    SetColumn(child, i);
                }
                else
                {
                    var row = new RowDefinition();
                    if (model.Children[i] is LayoutAnchorablePane)
                        BindingOperations.SetBinding(row, RowDefinition.HeightProperty, new Binding("DockHeight") { Source = model.Children[i] });
                    RowDefinitions.Add(row);
                    SetRow(child, i);
                }

                Children.Add(child);
            }
        }

        private static UIElement CreateControl(DependencyObject model)
        {
            if (model is LayoutPanel)
                return new LayoutPanelControl((LayoutPanel)model);
            if (model is LayoutAnchorablePane)
                return new LayoutAnchorablePaneControl(((LayoutAnchorablePane)model).Children);

            return new LayoutDocumentPaneControl(((LayoutDocumentPane)model).Children);
        }
    }

    /// <summary>
    /// Tabs of the pane's visible anchorables: header Title, body Content.
    /// </summary>
    public class LayoutAnchorablePaneControl : TabControl
    {
        internal LayoutAnchorablePaneControl(IEnumerable children)
        {
            ShowContents(this, children);
        }

        internal static void ShowContents(TabControl tabs, IEnumerable children)
        {
            // Hidden anchorables are filtered out; LayoutAnchorable.Show/Hide refresh this view.
            CollectionViewSource.GetDefaultView(children).Filter = item => !(item is LayoutAnchorable) || ((LayoutAnchorable)item).IsVisible;

            var body = new FrameworkElementFactory(typeof(ContentPresenter));
            body.SetBinding(ContentPresenter.ContentProperty, new Binding("Content"));

            var tabStyle = new Style(typeof(TabItem));
            tabStyle.Setters.Add(new Setter(TabItem.IsSelectedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay }));
            tabStyle.Setters.Add(new Setter(FrameworkElement.ToolTipProperty, new Binding("ToolTip")));

            tabs.DisplayMemberPath = "Title";
            tabs.ContentTemplate = new DataTemplate { VisualTree = body };
            tabs.ItemContainerStyle = tabStyle;
            tabs.ItemsSource = children;
        }
    }

    public class LayoutDocumentPaneControl : TabControl
    {
        internal LayoutDocumentPaneControl(IEnumerable children)
        {
            LayoutAnchorablePaneControl.ShowContents(this, children);
        }
    }
}
