using System.Collections.Generic;

using LogStormStudio.Decoders.Wnd;

namespace LogStormStudio.Ctrl.Configuration
{
    /// <summary>
    /// What the next GTKWave export shows. The commands fill the decoder, the run folder and the
    /// sample range; the GTKWave window fills the flags and the group names.
    /// </summary>
    public class GtkWaveConfig
    {
        /// <summary>
        /// Decoder whose trace is added to the waves; null exports no decoder trace.
        /// </summary>
        public DefinedDecoder decoder;
        public string resultDir;
        /// <summary>
        /// 1-based sample numbers as text, or "-" when the run has no samples.
        /// </summary>
        public string minSample;
        public string maxSample;
        public bool displayRawSamples;
        public bool displaySampleNumbers;
        /// <summary>
        /// Names of the selected probe groups, in the order they are written.
        /// </summary>
        public List<string> groupList;

        public GtkWaveConfig()
        {
            this.Reset();
        }

        public void Reset()
        {
            this.decoder = null;
            this.resultDir = "-";
            this.minSample = "-";
            this.maxSample = "-";
            this.displayRawSamples = false;
            this.displaySampleNumbers = false;
            this.groupList = new List<string>();
        }
    }
}
