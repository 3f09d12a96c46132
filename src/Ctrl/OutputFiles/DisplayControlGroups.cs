/*
 * Drives the group view's filtered sample list by swapping that list view's DataContext.
 * Invalidate and InvalidateNoColumnConfig bind a new VirtualizingCollection over the file-cache
 * provider, and Invalidate also reconfigures the list view's columns. Clear unbinds the list and,
 * unless keepColumns is true, also clears the group control.
 */
using LogStormStudio.Uc.Result;
using System.Windows;
using System.Windows.Controls;

namespace LogStormStudio.Ctrl.OutputFiles
{
    public class DisplayControlGroups
    {
        private SampleList sampleList;
        private GroupUC groupUC;
        private FileCacheSampleProvider fileCacheProvider;

        public DisplayControlGroups(ref SampleUC sampleUC, ref GroupUC groupUC, ref SampleList sampleList, ref FileCacheSampleProvider fileCacheProvider)
        {
            this.groupUC = groupUC;
            this.sampleList = sampleList;
            this.fileCacheProvider = fileCacheProvider;
        }

        //-------------------------------------


        public void Clear(bool keepColumns)
        {
            groupUC.filteredSamplesListView.DataContext = null;
            if (!keepColumns) groupUC.Clear();
        }

        //-------------------------------------


        public void Invalidate()
        {
            groupUC.filteredSamplesListView.DataContext = new VirtualizingCollection<Sample>(fileCacheProvider);
            groupUC.ConfigureListViewColumns();
        }

        //-------------------------------------


        public void InvalidateNoColumnConfig()
        {
            // Rebinds the data but leaves the existing column setup in place.
            groupUC.filteredSamplesListView.DataContext = new VirtualizingCollection<Sample>(fileCacheProvider);
        }

    }
}
