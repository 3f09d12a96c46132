/*
 * Adapts a FileCacheOverflow to IItemsProvider<Overflow>. The item count is the cache's line
 * count, and each fetched index becomes an Overflow built from that line's overflow number and
 * line number.
 */
using System.Collections.Generic;

namespace LogStormStudio.Ctrl.OutputFiles
{
    public class FileCacheOverflowProvider : IItemsProvider<Overflow>
    {
        FileCacheOverflow fileCacheOverflow;
        OverflowList overflowList;

        public FileCacheOverflowProvider(ref FileCacheOverflow fileCacheOverflow, ref OverflowList overflowList)
        {
            this.fileCacheOverflow = fileCacheOverflow;
            this.overflowList = overflowList;
        }

        public int FetchCount()
        {
            return (int)fileCacheOverflow.GetNrLines();           
        }

        public IList<Overflow> FetchRange(int startIndex, int count)
        {
            OverflowInfo overflowInfo = null;
            List<Overflow> overflowlist = new List<Overflow>();

            for (int i = startIndex; i < startIndex + count; i++)
            {
                // The count is re-read on each pass, so a range past the end is cut short: with 10
                // lines, FetchRange(8, 5) returns 2 items.
                if (i >= FetchCount())
                    break;

                overflowInfo = new OverflowInfo();
                fileCacheOverflow.GetLine(i, out overflowInfo);
                overflowlist.Add(MakeOverflow(ref overflowInfo));
            }
            return overflowlist;
        }

        Overflow MakeOverflow(ref OverflowInfo overflowInfo)
        {
            return new Overflow(overflowInfo.overflowNr, overflowInfo.lineNr);
        }
    }
}
