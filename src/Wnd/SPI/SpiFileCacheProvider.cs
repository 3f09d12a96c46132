/*
 * Adapts an SpiFileCache to IItemsProvider so a paging list can read SPI transfers: FetchCount
 * reports the cache's line count, and FetchRange reads the requested lines one at a time.
 */
using System.Collections.Generic;
using LogStormStudio.Ctrl.OutputFiles;

namespace LogStormStudio.Wnd.SPI
{
	class SpiFileCacheProvider : IItemsProvider<SpiTransfer>
	{
		private SpiFileCache spiFileCache;
		private SpiTransfersList spiTransfersList;

		public SpiFileCacheProvider(ref SpiFileCache spiFileCache, ref SpiTransfersList spiTransfersList)
		{
			this.spiFileCache = spiFileCache;
			this.spiTransfersList = spiTransfersList;
		}

		#region IItemsProvider Members

		public int FetchCount()
		{
			return (int)spiFileCache.GetNrLines();
		}

		public IList<SpiTransfer> FetchRange(int startIndex, int count)
		{
			SpiTransfer spiTransfer = null;
			List<SpiTransfer> spiList = new List<SpiTransfer>();
			// The range is clipped at the count, which is re-read on each step. For example, start
			// 95 and count 10 over 100 lines returns 5 transfers.
			for (int i = startIndex; i < (startIndex + count); i++)
			{
				if (i >= this.FetchCount())
				{
					break;
				}
				spiTransfer = new SpiTransfer();
				spiFileCache.GetLine(i, out spiTransfer);
				spiList.Add(spiTransfer);
			}
			return spiList;
		}

		#endregion
	}
}
