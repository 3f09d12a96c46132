// Plain stand-in for the AvalonDock docking library: the contents shown as tabs of a pane.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace AvalonDock.Layout
{
    [ContentProperty("Content")]
    public abstract class LayoutContent : DependencyObject
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(LayoutContent));

        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            "Content", typeof(object), typeof(LayoutContent));

        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.Register(
            "ToolTip", typeof(object), typeof(LayoutContent));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof(bool), typeof(LayoutContent));

        /// <summary>
        /// The children collection of the pane holding this content.
        /// </summary>
        internal IList Owner;

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public object ToolTip
        {
            get { return GetValue(ToolTipProperty); }
            set { SetValue(ToolTipProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Removes the content from its pane.
        /// </summary>
        public void Close()
        {
            if (Owner != null)
                Owner.Remove(this);

            Owner = null;
        }
    }

    public class LayoutAnchorable : LayoutContent
    {
        private bool isVisible = true;

        public event EventHandler IsVisibleChanged;

        public bool IsVisible
        {
            get { return isVisible; }
        }

        public void Show()
        {
            SetVisible(true);
        }

        public void Hide()
        {
            SetVisible(false);
        }

        /// <summary>
        /// Hide here only flips the flag and refreshes the pane's filtered view, so the anchorable
        /// stays in its pane's Children; in AvalonDock, Hide moves the anchorable out of its pane
        /// into the layout root's Hidden collection and Show puts it back.
        /// </summary>
        private void SetVisible(bool visible)
        {
            if (isVisible == visible)
                return;

            isVisible = visible;

            // The pane's tab control shows only visible anchorables.
            if (Owner != null)
                CollectionViewSource.GetDefaultView(Owner).Refresh();

            if (IsVisibleChanged != null)
                IsVisibleChanged(this, EventArgs.Empty);
        }
    }
}
