/*
 * Supplies sample rows on demand to a virtualising list, which asks for a total count and then for
 * index ranges. Each row is read from the sample file cache and wrapped in a Sample.
 */
using System.Collections.Generic;

using LogStormStudio.Wnd.I2C;

namespace LogStormStudio.Ctrl.OutputFiles
{
  public class FileCacheSampleProvider : IItemsProvider<Sample>
  {
    private FileCacheSample fileCacheSample;
    private SampleList sampleList;

    public FileCacheSampleProvider(ref FileCacheSample fileCacheSample, ref SampleList sampleList)
    {
      this.fileCacheSample = fileCacheSample;
      this.sampleList = sampleList;
    }

    public int FetchCount()
    {
      return (int)fileCacheSample.GetNrLines();
    }

    /// <summary>
    /// Stops at the cache's line count, so a range past the end returns fewer items. For example,
    /// startIndex 95 and count 10 over 100 lines yields 5 samples.
    /// </summary>
    public System.Collections.Generic.IList<Sample> FetchRange(int startIndex, int count)
    {
      SampleInfo sampleInfo = null;
      List<Sample> samples = new List<Sample>();

      for (int lineNr = startIndex; lineNr < startIndex + count; lineNr++)
      {
        // End of file?
        if (lineNr >= FetchCount()) break;

        sampleInfo = new SampleInfo();

        fileCacheSample.GetLine(lineNr, out sampleInfo);
        samples.Add(MakeSample(ref sampleInfo));

      }


      return samples;
    }

    private Sample MakeSample(ref SampleInfo sampleInfo)
    {
      return new Sample(sampleInfo.sampleNr, sampleInfo.sample, sampleInfo.flags);
    }
  }
}
