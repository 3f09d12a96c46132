/*
 * Adapts an I2CFileCache to the IItemsProvider interface. FetchCount reports the cache's line
 * count, and FetchRange builds one I2CTransfer per line for a requested window of indices.
 */
using System.Collections.Generic;

using LogStormStudio.Ctrl.OutputFiles;

namespace LogStormStudio.Wnd.I2C
{
    /// <summary>
    /// provider for the i2c file cache
    /// </summary>
    class I2CFileCacheProvider : IItemsProvider<I2CTransfer>
    {
        private I2CFileCache i2CFileCache;
        private I2CTransfersList i2cTransfersList;

        /// <summary>
        /// constructor
        /// </summary>
        public I2CFileCacheProvider(ref I2CFileCache i2CFileCache, ref I2CTransfersList i2cTransfersList)
        {
            this.i2CFileCache = i2CFileCache;
            this.i2cTransfersList = i2cTransfersList;
        }

        /// <summary>
        /// fetch the number of lines
        /// </summary>
        public int FetchCount()
        {
            // The cache's line count is cast to int.
            return (int)i2CFileCache.GetNrLines();
        }

        /// <summary>
        /// fetch a range of lines
        /// </summary>
        public IList<I2CTransfer> FetchRange(int startIndex, int count)
        {
            I2CTransfer item = null;
            List<I2CTransfer> list = new List<I2CTransfer>();
            for(int i = startIndex; i < startIndex + count; i++)
            {
                // This stops at the last line, so a window past the end returns a shorter list.
                // With 5 lines, start 3 and count 4 yield only indices 3 and 4.
                if (i >= FetchCount())
                    break;

                // Each index gets its own object, so the list entries are distinct.
                item = new I2CTransfer();
                i2CFileCache.GetLine(i, out item);
                list.Add(item);
            }

            return list;
        }
    }
}
