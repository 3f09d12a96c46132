/*
 * Shows the run result directories found under the configured logging output directory and keeps
 * that list in step with the disk. Populate rebuilds the list in creation order when directory
 * names and list entries differ, and raises the bubbling Populated event only then. Selecting a
 * run restarts the main window's display on it, and GetResultDir returns its full path. Deleting
 * goes through a confirmation, a check of which runs decoders use, notice to the decoder manager,
 * recursive directory removal and a repopulate that restores the selection near where it was.
 * Renaming is handed to the item's EditableTextBlock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Linq;
using System.Diagnostics;
using AvalonDock;

namespace LogStormStudio.Uc.Runs
{
    /// <summary>
    /// Interaction logic for RunHistoryUC.xaml
    /// </summary>

    public partial class RunHistoryUC : UserControl
    {
        /// <summary>
        /// Registered with MainWnd as owner type and with bubbling routing, so handlers on
        /// ancestors of this control receive it.
        /// </summary>
        static public readonly RoutedEvent PopulatedEvent = EventManager.RegisterRoutedEvent("Populated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MainWnd));

        private MainWnd mw;

        public RunHistoryList  runHistoryList = new RunHistoryList();

        public RunHistoryUC()
        {
            InitializeComponent();
            mw = (MainWnd)Application.Current.MainWindow;
            // The list is the DataContext, and SelectedIndex is used elsewhere as an index into
            // it, so the view must show the items in list order.
            this.DataContext = runHistoryList;
        }

        public event RoutedEventHandler Populated
        {
            add { AddHandler(PopulatedEvent, value); }
            remove { RemoveHandler(PopulatedEvent, value); }
        }

        void RaisePopulatedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(RunHistoryUC.PopulatedEvent);
            RaiseEvent(newEventArgs);
        }

        public void Clear()
        {
            runHistoryList.Clear();
        }

        public void Populate(bool selectLast)
        {
            bool runHistoryItemAdded = false;
            bool runHistoryItemRemoved = false;

            DirectoryInfo DIR = new DirectoryInfo(mw.configStore.logging.OutputDir);

            // If the output directory is missing, the list is left as it is and no event is
            // raised.
            if (Directory.Exists(DIR.FullName) == false)
                return;
            
            // Create an array representing the files in the current directory.
            DirectoryInfo[] MySub = DIR.GetDirectories();
           
            // number of directories equal to number of history items, each one listed. Nothing to do...
            if (MySub.Length == runHistoryList.Count && MySub.All(d => InList(d.Name, ref runHistoryList)))
                return;

            //sort it oldest first
            SortMySub(ref MySub);

            // check for added entry
            foreach (DirectoryInfo foundDirectory in MySub)
            {
                // A directory whose name is missing from the list counts as an addition; the
                // removal scan below runs only if no addition was found.
                if (InList(foundDirectory.Name, ref runHistoryList) == false)
                {
                    runHistoryItemAdded = true;
                    break;
                }
            }

            // check for removed entry
            if (runHistoryItemAdded == false)
            {
                for (int i = 0; i < runHistoryList.Count; i++)
                {
                    // A list entry with no directory of the same name counts as a removal.
                    if (InDirectory(runHistoryList[i].Name, ref MySub) == false)
                    {
                        runHistoryItemRemoved = true;
                        break;
                    }
                }
            }

            // switched one for another (delete one, add another)
            if (runHistoryItemAdded || runHistoryItemRemoved)
            {
                // Any difference rebuilds the whole list from the sorted directories, so entries
                // appear oldest first.
                runHistoryList.Clear();

                foreach (DirectoryInfo foundDirectory in MySub)
                {
                    Add(foundDirectory.Name);
                }

                // selectLast picks the newest run, which sorts last.
                if (selectLast && runHistoryList.Count() > 0)
                        runsListView.SelectedIndex = runHistoryList.Count() - 1;

                // With no runs left, the display status is cleared if it exists.
                if (runHistoryList.Count() == 0 && mw.mainCtrl.displayControlStatus != null)
                    mw.mainCtrl.displayControlStatus.Clear();

                // Populated is raised only after a rebuild, never when nothing changed.
                this.RaisePopulatedEvent();
            }
        }

        /// <summary>
        /// Ascending bubble sort by creation time, oldest first.
        /// </summary>
        void SortMySub(ref DirectoryInfo[] MySub)
        {
            DirectoryInfo Temp;
            for (int Ctr = 0; Ctr < MySub.Count() - 1; Ctr++)
                for (int a = 0; a < MySub.Count() - 1; a++)
                {
                    // Only pairs where the earlier entry is strictly newer are swapped, so
                    // directories with equal creation times keep the order GetDirectories
                    // returned; n directories take n-1 passes.
                    if (MySub[a].CreationTime > MySub[a + 1].CreationTime)
                    {
                        Temp = MySub[a + 1];           // swap criteria
                        MySub[a + 1] = MySub[a];       //
                        MySub[a] = Temp;               //
                    }
                }
        }

        /// <summary>
        /// Linear search for an exact, case-sensitive name match; InList below does the same over
        /// the history list.
        /// </summary>
        bool InDirectory(string item, ref DirectoryInfo[] mySub)
        {
            foreach (DirectoryInfo foundDirectory in mySub)
            {
                if (foundDirectory.Name == item)
                {
                    return true;
                }
            }
            return false;
        }

        bool InList(string dir, ref RunHistoryList runHistoryList)
        {
            for (int j = 0; j < runHistoryList.Count; j++)
            {
                if (runHistoryList[j].Name == dir)
                {
                    return true;
                }
            }
            return false;
        }

        public void Add(string DirName)
        {
            runHistoryList.Add(new RunHistoryListItem(DirName));
        }

        public string GetResultDir()
        {
            string resultDir = "";

            // Both conditions are evaluated because | does not short-circuit; with no runs or no
            // selection, the placeholder "-" is returned instead of a path.
            if (runHistoryList.Count() <= 0 | runsListView.SelectedIndex==-1)
            {
                resultDir = "-";
                return resultDir;
            }

            // The path joins OutputDir and the selected run's name with a backslash.
            resultDir = mw.configStore.logging.OutputDir + "\\" + runHistoryList[runsListView.SelectedIndex].Name;
            return resultDir;
        }

        private void runsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty list, as after Clear, skips restarting the display.
            if (runsListView.Items.Count == 0)
                return;

            mw.mainCtrl.SetFiles(0);   // restart with lowest run nr
            mw.mainCtrl.StartDisplayControl();
            mw.mainCtrl.Invalidate(true, true, true);
        }

        private void runsListView_KeyUp(object sender, KeyEventArgs e)
        {
            // Backspace acts like Delete and removes only the selected runs, never all of them.
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                DeleteItems(false); 
                return;
            }
            if (e.Key == Key.F2)
            {
                RenameItem();
                return;
            }
        }

        private void renameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            RenameItem();
        }

        private void RenameItem()
        {
            string curName = GetCurName();
            // Nothing is renamed unless exactly one run is selected; GetCurName returns an empty
            // string otherwise.
            if (curName == "")
                return;

            EditableTextBlock nameTextBlock = FindEditableTextBlock();
            nameTextBlock.OnF2Click();
        }

        // return first selected name
        private string GetCurName()
        {
            string curName = "";

            int curIndex = runsListView.SelectedIndex;
            // SelectedItems covers a multi-selection, which SelectedIndex alone cannot show; more
            // than one selected item shows a hint and yields an empty name.
            System.Collections.IList itemList = runsListView.SelectedItems;

            if (itemList.Count == 0)
                return curName;

            if (itemList.Count > 1)
            {
                MessageBox.Show("Please select only one item.", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return curName;
            }

            curName = ((RunHistoryListItem)itemList[0]).Name;

            return curName;
        }

        public EditableTextBlock FindEditableTextBlock()
        {
            object item = runsListView.SelectedItem;
            if (item == null)
                return null;

            // The generated ListViewItem for the selected item is searched for the element named
            // nameTextBlock.
            ListViewItem container = (ListViewItem)runsListView.ItemContainerGenerator.ContainerFromItem(item);
            EditableTextBlock nameTextBlock = FindByName("nameTextBlock", container) as EditableTextBlock;

            return nameTextBlock;
        }

        private FrameworkElement FindByName(string name, FrameworkElement root)
        {
            // Depth-first search with an explicit stack: the root is tested first, then its
            // children are pushed in order and popped last first. Children that are not
            // FrameworkElement are skipped, together with everything below them; the first match
            // is returned, or null if there is none.
            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();
                if (current.Name == name)
                    return current;

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        tree.Push((FrameworkElement)child);
                }
            }

            return null;
        }

        private void deleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            DeleteItems(false);
        }

        private void deleteAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            DeleteItems(true);
        }

        private void DeleteItems(bool deleteAll)
        {
            // The index is kept so that PopulateUC can reselect a nearby run after the deletion.
            int curIndex = runsListView.SelectedIndex;
            System.Collections.IList itemList = runsListView.SelectedItems;

            // At least one run must be selected, even for delete all.
            if (itemList.Count == 0)
                return;

            string resultStr = "Deleting history item" + (itemList.Count > 1 ? "s" : "") + "...";
            // Progress is written without a line break; "cancelled" or "done" completes the same
            // output line.
            mw.OutputUC.Write(resultStr);

            if (ConfirmDelete(deleteAll, ref itemList) == false)
            {
                mw.OutputUC.Write("cancelled\n");
                return;
            }

            // itemList is the control's live SelectedItems, so selecting all here widens it to
            // every run before the in-use check and the deletion read it.
            if (deleteAll)
                runsListView.SelectAll();

            // If any run to delete is used by a decoder, the user must confirm closing those
            // decoders; Cancel aborts the whole deletion, including the runs not in use.
            IList usedList = UsedItems(ref itemList);
            if (usedList.Count>0)
            {
                if (DeleteUsedItems(ref usedList) == false)
                {
                    mw.OutputUC.Write("cancelled\n");
                    return;
                }
            }

            // Deletion happens before repopulating, so the rebuilt list reflects the removed
            // directories.
            DeleteResults(ref itemList);

            PopulateUC(curIndex);

            mw.OutputUC.Write("done\n");
            return;
        }

        private bool ConfirmDelete(bool deleteAll, ref IList itemList)
        {
            string text = "";

            // For delete all the question lists no names, because the selection has not been
            // widened yet.
            if (deleteAll)
                text += "Are you sure you want to delete all results?\n";
            else
            {
                text += "Are you sure you want to delete following results?\n";
                for (int i = 0; i < itemList.Count; i++)
                    text += "\t" + ((RunHistoryListItem)itemList[i]).Name + "\n";
            }

            MessageBoxResult result = MessageBox.Show(text, "Confirm delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
                return true;
            else
                return false;
        }

        private IList UsedItems(ref IList itemList)
        {
            List<object> usedList = new List<object>();

            for (int i = 0; i < itemList.Count; i++)
                if (mw.decoderWndMgmt.IsHistoryItemUsed((RunHistoryListItem)itemList[i]))
                    usedList.Add(itemList[i]);

            return usedList;
        }

        private bool DeleteUsedItems(ref IList itemList)
        {
            bool multipleSelected = itemList.Count > 1 ? true : false;

            string title = "Selected item" + (multipleSelected ? "s" : "") + "in use...";
            string text = "The following item" + (multipleSelected ? "s are" : " is") + 
                          " used by decoder" + (multipleSelected ? "s" : "") + " :\n";
            for (int i = 0; i < itemList.Count; i++)
                text += "\t" + ((RunHistoryListItem)itemList[i]).Name + "\n";
            text += "\nPress OK to close the decoder" + (multipleSelected ? "s" : "");
            text += " and delete the selected item" + (multipleSelected ? "s" : "") + ".\n";
            text += "Press Cancel otherwise.";

            // Cancel is the default button, so pressing Enter keeps the runs.
            if (MessageBox.Show(text, title, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                return true;
            else
                return false;
        }

        private void DeleteResults(ref IList itemList)
        {
            for (int i = 0; i < itemList.Count; i++)
            {
                // The decoder manager is told about each run before its directory is removed.
                mw.decoderWndMgmt.DeletedHistoryItem((RunHistoryListItem)itemList[i]);
                DeleteDirectory(mw.configStore.logging.OutputDir + "\\" + ((RunHistoryListItem)itemList[i]).Name);
            }
        }

        private void DeleteDirectory(string dirName)
        {
            try
            {
                string[] files = Directory.GetFiles(dirName);
                string[] dirs = Directory.GetDirectories(dirName);

                foreach (string fileName in files)
                {
                    // Attributes are reset to Normal so that read-only files can be deleted.
                    File.SetAttributes(fileName, FileAttributes.Normal);
                    File.Delete(fileName);
                }

                DirectoryInfo DIR = Directory.GetParent(dirName);
                // The parent's subdirectory list is captured before anything inside dirName is
                // removed, for the check after Directory.Delete.
                DirectoryInfo[] MySubStart = DIR.GetDirectories();

                foreach (string directoryName in dirs)
                {
                    // Subdirectories are emptied and removed recursively first, because
                    // Directory.Delete with false removes only an empty directory.
                    DeleteDirectory(directoryName);
                }

                Directory.Delete(dirName, false);

                Stopwatch sw = new Stopwatch();
                sw.Start();
                DirectoryInfo[] MySub = null;
                // Polls the parent for up to one second until its subdirectory count differs from
                // the snapshot, since the directory can still be listed right after Delete
                // returns. Example: the parent had 5 entries; once a listing shows 4, the loop
                // stops.
                do
                {
                    MySub = DIR.GetDirectories();
                    if (MySub.Length != MySubStart.Length)
                        break;
                } while (sw.Elapsed.TotalMilliseconds < 1000);
                // If the count did not change within that second, a warning names the directory.
                if (MySub.Length == MySubStart.Length)
                {
                    string delErrMssg = "";
                    delErrMssg += "Failed to delete directory " + dirName;
                    MessageBox.Show(delErrMssg, "", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                return;
            }
            catch (Exception e)
            {
                // Any exception on the way, whether from a file or a nested directory, ends this
                // call with a warning that carries the exception message.
                string delErrMssg = "";
                delErrMssg += "Failed to delete directory " + dirName + "\n\n" + e.Message;
                MessageBox.Show(delErrMssg, "", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void PopulateUC(int selectIndex)
        {
            // Populate(false) leaves the selection to this method instead of jumping to the newest
            // run.
            mw.RunHistory.Populate(false);

            // Example: with 5 runs and index 4 deleted, 4 runs remain, 4 is out of range and the
            // last run, index 3, is selected; with none left, the index becomes -1.
            if (selectIndex < runHistoryList.Count)
                runsListView.SelectedIndex = selectIndex;
            else
                runsListView.SelectedIndex = runsListView.Items.Count - 1;

           // With no selection left, the main window's views are cleared.
           if (runsListView.SelectedIndex == -1)
                mw.ClearGui();
        }

        private void decoderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mw.commands.Decoders();
        }
    }
}
