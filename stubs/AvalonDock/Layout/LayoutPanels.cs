// Plain stand-in for the AvalonDock docking library: the layout model (root, panels, panes).
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace AvalonDock.Layout
{
    [ContentProperty("RootPanel")]
    public class LayoutRoot : DependencyObject
    {
        public LayoutPanel RootPanel { get; set; }
    }

    /// <summary>
    /// Children are LayoutPanels, LayoutAnchorablePanes or LayoutDocumentPanes.
    /// </summary>
    [ContentProperty("Children")]
    public class LayoutPanel : DependencyObject
    {
        /// <summary>
        /// A plain Collection raises no change notifications, and LayoutPanelControl builds its
        /// grid once from it, so children added later never show; AvalonDock keeps panel children
        /// in an ObservableCollection that its controls follow.
        /// </summary>
        private Collection<DependencyObject> children = new Collection<DependencyObject>();

        public Orientation Orientation { get; set; }

        public Collection<DependencyObject> Children
        {
            get { return children; }
        }
    }

    [ContentProperty("Children")]
    public class LayoutAnchorablePane : DependencyObject
    {
        public static readonly DependencyProperty DockHeightProperty = DependencyProperty.Register(
            "DockHeight", typeof(GridLength), typeof(LayoutAnchorablePane), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));

        private LayoutCollection<LayoutAnchorable> children = new LayoutCollection<LayoutAnchorable>();

        public ObservableCollection<LayoutAnchorable> Children
        {
            get { return children; }
        }

        public int SelectedContentIndex
        {
            get { return children.SelectedIndex; }
            set { children.SelectedIndex = value; }
        }

        /// <summary>
        /// Height of the pane's row when it sits in a vertical panel.
        /// </summary>
        public GridLength DockHeight
        {
            get { return (GridLength)GetValue(DockHeightProperty); }
            set { SetValue(DockHeightProperty, value); }
        }
    }

    [ContentProperty("Children")]
    public class LayoutDocumentPane : DependencyObject
    {
        private LayoutCollection<LayoutContent> children = new LayoutCollection<LayoutContent>();

        public ObservableCollection<LayoutContent> Children
        {
            get { return children; }
        }

        public int SelectedContentIndex
        {
            get { return children.SelectedIndex; }
            set { children.SelectedIndex = value; }
        }
    }

    /// <summary>
    /// Children of a pane: each content learns its pane (for Close and Hide/Show).
    /// </summary>
    internal class LayoutCollection<T> : ObservableCollection<T> where T : LayoutContent
    {
        public int SelectedIndex
        {
            get
            {
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].IsSelected)
                        return i;
                }

                return -1;
            }
            set
            {
                for (int i = 0; i < Count; i++)
                    this[i].IsSelected = (i == value);
            }
        }

        /// <summary>
        /// Only insertion sets Owner in this stub; a removed item keeps Owner, whereas AvalonDock
        /// sets a removed child's Parent to null.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            item.Owner = this;
            base.InsertItem(index, item);
        }
    }
}
