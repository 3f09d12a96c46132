/*
 * Connects a list view of I2C transfers to an I2C file cache. A cache provider is built over the
 * file cache and a transfers list, and the view's DataContext becomes a virtualizing collection
 * over that provider. Clear unbinds the view, and Invalidate binds a fresh collection over the
 * same provider so the rows are read again.
 */
using LogStormStudio.Ctrl.OutputFiles;

namespace LogStormStudio.Wnd.I2C
{
    class I2CDisplayControl
    {
        private I2CTransfersList i2cTransfersList;
        private I2CTransfersListView i2cTransfersListView;
        private I2CFileCacheProvider i2cFileCacheProvider;

        public I2CDisplayControl(ref I2CTransfersListView i2cTransfersListView, ref I2CFileCache i2cFileCache)
        {

            this.i2cTransfersListView = i2cTransfersListView;
            i2cTransfersList = new I2CTransfersList();

            i2cFileCacheProvider = new I2CFileCacheProvider(ref i2cFileCache, ref i2cTransfersList);
            i2cTransfersListView.listView.DataContext = new VirtualizingCollection<I2CTransfer>(i2cFileCacheProvider);
        }

        public void Clear()
        {
            i2cTransfersListView.listView.DataContext = null;
        }       
        
        public void Invalidate()
        {
            i2cTransfersListView.listView.DataContext = new VirtualizingCollection<I2CTransfer>(i2cFileCacheProvider);
        }
    }
}
