/*
 * Supplies Run items on demand from a FileCacheRun line cache through IItemsProvider. FetchCount
 * reports the number of cached lines, and FetchRange turns each requested line into a Run built
 * from its run and line numbers.
 */
using System.Collections.Generic;

namespace LogStormStudio.Ctrl.OutputFiles
{
    public class FileCacheRunProvider : IItemsProvider<Run>
    {
        FileCacheRun fileCacheRun;
        RunList runList;

        public FileCacheRunProvider(ref FileCacheRun fileCacheRun, ref RunList runList)
        {
            this.fileCacheRun = fileCacheRun;
            this.runList = runList;
        }

        public int FetchCount()
        {
            return (int)fileCacheRun.GetNrLines();
        }

        public IList<Run> FetchRange(int startIndex, int count)
        {
            RunInfo runInfo = null; 
            List<Run> runs = new List<Run>(); 

            // Stops early at the end of the cache, so FetchRange(95, 10) over 100 lines returns 5
            // runs; the count is read again on every pass.
            for (int i = startIndex; i < startIndex + count; i++)
            {
                if (i >= this.FetchCount())
                    break;

                runInfo = new RunInfo();
                fileCacheRun.GetLine(i, out runInfo);
                runs.Add(MakeRun(ref runInfo));
            }

            return runs;
        }
                
        Run MakeRun(ref RunInfo runInfo)
        {            
           return new Run(runInfo.runNr, runInfo.lineNr);
        }
    }
}
