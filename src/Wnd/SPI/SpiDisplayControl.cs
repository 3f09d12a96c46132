using LogStormStudio.Ctrl.OutputFiles;

namespace LogStormStudio.Wnd.SPI
{
    /// <summary>
    /// Feeds the SPI transfers list view through a virtualizing collection over the SPI file cache.
    /// </summary>
    class SpiDisplayControl
    {
        private SpiTransfersList spiTransfersList;
        private SpiTransfersListView spiTransfersListView;
        private SpiFileCacheProvider spiFileCacheProvider;

        public SpiDisplayControl(ref SpiTransfersListView spiTransfersListView, ref SpiFileCache spiFileCache)
        {

            this.spiTransfersListView = spiTransfersListView;
            spiTransfersList = new SpiTransfersList();

            spiFileCacheProvider = new SpiFileCacheProvider(ref spiFileCache, ref spiTransfersList);
            spiTransfersListView.listView.DataContext = new VirtualizingCollection<SpiTransfer>(spiFileCacheProvider);
        }
    }
}
