using System.Collections.ObjectModel;

namespace LogStormStudio.Uc.Runs
{
    /// <summary>
    /// The runs shown in the run history, one item per run directory, oldest first. Bound views
    /// update when items are added or removed.
    /// </summary>
    public class RunHistoryList : ObservableCollection<RunHistoryListItem>
    {
    }

    /// <summary>
    /// One run directory, by name only (no path). The setter is used by the two-way binding of the
    /// editable name, so a rename is seen by GetResultDir.
    /// </summary>
    public class RunHistoryListItem
    {
        public RunHistoryListItem(string dirName)
        {
            Name = dirName;
        }

        public string Name { get; set; }
    }
}
