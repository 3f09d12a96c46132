/*
 * List control for overflow entries. Selecting an entry scrolls both the main sample list and the
 * filtered sample list to that entry's position in the sample file. A mouse press points the main
 * window's find and go-to windows at this list. Find and GoTo forward to helper objects that the
 * constructor builds around overflowListView. A converter alternates row backgrounds between gray
 * and white by line-number parity.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace LogStormStudio.Uc.Result {
    public partial class OverflowUC : UserControl {
        FindInRunList findInList;
        GoToLine goToLine;

        public OverflowUC() {
            InitializeComponent();
            // The helpers hold the list view from construction onward, so InitializeComponent must
            // run first to create it.
            findInList = new FindInRunList(ref overflowListView);
            goToLine = new GoToLine(ref overflowListView);
        }

        /// <summary>
        /// Depth-first visual-tree search that returns the first descendant of the requested type,
        /// or null if there is none; a child of the wrong type is searched fully before its next
        /// sibling.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject {
            // Search immediate children 
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++) {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is childItem) {
                    return (childItem)child;
                }
                else {
                    // Recursively drill down the tree 
                    childItem childOfChild = FindVisualChild<childItem>(child);

                    if (childOfChild != null) {
                        return childOfChild;
                    }
                }
            }

            return null;
        }

        private void overflowListView_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            Ctrl.OutputFiles.Overflow ov = (Ctrl.OutputFiles.Overflow)overflowListView.SelectedItem;
            if (ov == null) return;

            MainWnd mainWnd = (MainWnd)Application.Current.MainWindow;
            ListView sampleListView = mainWnd.mainCtrl.sampleUC.sampleListView;
            ListView filteredSampleListView = mainWnd.mainCtrl.groupUC.filteredSamplesListView;
            ulong lineNr = ov.LineNr;

            // The entry's line number is translated through GetSampleOffsetInFile before it is
            // used as a scroll position.
            lineNr = mainWnd.mainCtrl.GetSampleOffsetInFile(lineNr);

            ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(sampleListView);
            // The offset is reduced by one to make it zero-based, so position 10 scrolls to
            // vertical offset 9 in both lists.
            scrollViewer.ScrollToVerticalOffset(lineNr-1);
            ScrollViewer filteredSampleScrollViewer = FindVisualChild<ScrollViewer>(filteredSampleListView);
            filteredSampleScrollViewer.ScrollToVerticalOffset(lineNr-1);
        }

        #region overflowListView_PreviewMouseDown

        private void overflowListView_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            MainWnd mainWnd = (MainWnd)Application.Current.MainWindow;

            // Registering this list with the shared find and go-to windows on each press makes
            // later searches and jumps target it rather than another list.
            mainWnd.mainCtrl.findWnd.SetCurrentView(overflowListView, this);
            mainWnd.mainCtrl.goToWnd.SetCurrentView(this, "Go To Run", "Run number:");
        }

        #endregion overflowListView_PreviewMouseDown

        public int Find(string property, string value, Wnd.Search.Find.FindCfgStruct findCfg) {
            return findInList.Find(property, value, findCfg);
        }

        public int GoTo(uint lineNr) {
            return goToLine.GoTo(lineNr);
        }

    }

    [ValueConversion(typeof(object), typeof(int))]
    public class BackgroundColorOverflowUC : IValueConverter {

	    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            uint linenr = (uint)System.Convert.ChangeType(value, typeof(uint));

            if ((linenr % 2) == 1) 
                return "Gray";
            else
                return "White";
		}

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			// Only one-way binding is supported.
			throw new NotSupportedException("ConvertBack not supported");
		}
    }

}
