/*
 * Selects and scrolls to a 1-based line in a ListView. GoTo checks the number against the item
 * count, turns it into a 0-based index and returns 0 on success or -1 when out of range.
 * UpdateScrollViewer then sets the selection and uses FindVisualChild to locate the ScrollViewer
 * inside the ListView's template, and sets its vertical offset.
 */
using System;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace LogStormStudio.Uc.Result
{
    class GoToLine
    {
        private ListView listView;

        public GoToLine( ref ListView listView )
        {
            this.listView = listView;
        }

        public int GoTo( uint lineNr )
        {
            if ( lineNr > 0 && (long)lineNr <= listView.Items.Count )
            {
                UpdateScrollViewer( (int)lineNr - 1 );
                return 0;
            }
            return -1;

        }

        private void UpdateScrollViewer( Int32 index )
        {
            listView.SelectedIndex = index;
            var scrollViewer = FindVisualChild<ScrollViewer>( listView );
            scrollViewer.ScrollToVerticalOffset( index );
        }

        childItem FindVisualChild<childItem>( DependencyObject obj )
            where childItem : DependencyObject
        {
            // Depth-first search in child order that returns the first descendant of the requested
            // type, or null when no descendant matches.
            for ( int i = 0; i < VisualTreeHelper.GetChildrenCount( obj ); i++ )
            {
                DependencyObject child = VisualTreeHelper.GetChild( obj, i );
                if ( child != null && child is childItem )
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>( child );
                    if ( childOfChild != null )
                        return childOfChild;
                }
            }
            return null;
        }


    }
}
