/*
 * Binds the overflow list view to a virtualized collection that reads overflow entries from a file
 * cache through FileCacheOverflowProvider. The provider is built once, over the cache and a fresh
 * OverflowList, and Clear and Invalidate only swap the view's DataContext.
 */
using LogStormStudio.Uc.Result;

namespace LogStormStudio.Ctrl.OutputFiles {
    public class DisplayControlOverflow {
        //
        // Private attributes
        //
        private OverflowList                overflowList;
        private OverflowUC                  overflowUC;
        private FileCacheOverflowProvider   fileCacheOverflowProvider;


        //
        // Constructors
        //
        public DisplayControlOverflow(ref OverflowUC overflowUC, ref FileCacheOverflow fileCacheOverflow) { 
            this.overflowUC                         = overflowUC;
            overflowList                            = new OverflowList();
            fileCacheOverflowProvider               = new FileCacheOverflowProvider(ref fileCacheOverflow, ref overflowList);
            // The collection pulls entries through the provider rather than holding a copy of the
            // cache.
            overflowUC.overflowListView.DataContext = new VirtualizingCollection<Overflow>(fileCacheOverflowProvider);
        }

        //
        // User callable functions
        //
        public void Clear() {
            overflowUC.overflowListView.DataContext = null;
        }

        public void Invalidate() {
            // A new collection over the same provider makes the view rebind and read its entries
            // again, so Clear followed by Invalidate restores the list.
            overflowUC.overflowListView.DataContext = new VirtualizingCollection<Overflow>(fileCacheOverflowProvider);
        }

    }
}
