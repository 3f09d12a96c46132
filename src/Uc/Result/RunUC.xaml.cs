/*
 * User control for a run list. Selecting a run scrolls the main window's sample list and group
 * list to that run's position, and pressing the mouse on the list makes it the target of the
 * shared find and go-to windows. Find and GoTo hand off to helpers that the constructor builds
 * over the same list view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LogStormStudio.Ctrl.OutputFiles;
using static LogStormStudio.Wnd.Search.Find;

namespace LogStormStudio.Uc.Result
{
    /// <summary>
    /// Interaction logic for RunUC.xaml
    /// </summary>
    public partial class RunUC : System.Windows.Controls.UserControl
    {
        /**********************************************
         * 'Global' variables
         **********************************************/
        #region Global variables
        private FindInRunList findInList;
        private GoToLine goToLine;
        #endregion

        public RunUC()
        {
            this.InitializeComponent();
            
            // Insert code required on object creation below this point.
            this.findInList = new FindInRunList(ref this.runListView);
            // Both helpers receive the same list view by reference, so Find and GoTo below act on
            // this run list.
            this.goToLine = new GoToLine(ref this.runListView);
        }

        /// <summary>
        /// Depth-first search of the visual tree: each child is tested, then its own subtree is
        /// searched before the next sibling. It returns the first element of the requested type, or
        /// null if there is none.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            // Search immediate children first
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is childItem)
                    return (childItem)child;

                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);

                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        private void runListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Run selectedRun = (Run)this.runListView.SelectedItem;
            // SelectionChanged also fires when the selection is cleared, which leaves SelectedItem
            // null and nothing to scroll to.
            if (selectedRun == null)
            {
                return;
            }
            MainWnd mw = (MainWnd)System.Windows.Application.Current.MainWindow;

            ListView sampleListView = mw.mainCtrl.sampleUC.sampleListView;
            ListView groupListView = mw.mainCtrl.groupUC.filteredSamplesListView;

            ulong lineNr = selectedRun.LineNr;
            // The main control maps the run's line number to a sample offset, and that one offset
            // drives both lists.
            lineNr = mw.mainCtrl.GetSampleOffsetInFile(lineNr);

            ScrollViewer sampleScrollViewer = FindVisualChild<ScrollViewer>(sampleListView);
            // Each list scrolls to one less than the mapped offset, so an offset of 10 gives 9.
            // The group list gets the same position, so the two views stay aligned.
            sampleScrollViewer.ScrollToVerticalOffset(lineNr-1);

            ScrollViewer groupScrollViewer = FindVisualChild<ScrollViewer>(groupListView);
            groupScrollViewer.ScrollToVerticalOffset(lineNr-1);

        }

        private void runListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            MainWnd mw = (MainWnd)System.Windows.Application.Current.MainWindow;
            // This runs on preview, before the list handles the click, and makes this run list the
            // target of the shared find and go-to windows.
            mw.mainCtrl.findWnd.SetCurrentView(this.runListView, this);
            mw.mainCtrl.goToWnd.SetCurrentView(this, "Go To Run", "Run number:");
        }

        public int Find(string property, string value, FindCfgStruct findCfg)
        {
            return this.findInList.Find(property, value, findCfg);
        }

        public int GoTo(uint lineNr)
        {
            return this.goToLine.GoTo(lineNr);
        }
    }
}
