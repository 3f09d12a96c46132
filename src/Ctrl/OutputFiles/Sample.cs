/*
 * One sample, holding its number, value and flag string, plus an observable collection of samples
 * that raises change notifications for bound views.
 */
using System.Collections.ObjectModel;

namespace LogStormStudio.Ctrl.OutputFiles
{
    public class Sample
    {
        private ulong sampleNr;
        private uint value;
        /// <summary>
        /// The default only lasts until construction, because the constructor always assigns Flags,
        /// even when the argument is null.
        /// </summary>
        private string flags = "----";

        public Sample(ulong sampleNr, uint value, string flags)
        {
            this.SampleNr = sampleNr;
            this.Value = value;
            this.Flags = flags;
        }

        public ulong SampleNr
        {
            get { return this.sampleNr; }
            set { this.sampleNr = value; }
        }

        /// <summary>
        /// Read-only alias of SampleNr.
        /// </summary>
        public ulong Nr { get { return this.sampleNr; } }

        public uint Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public string Flags
        {
            get { return this.flags; }
            set { this.flags = value; }
        }

        /// <summary>
        /// Read-only alias returning the same string as Flags.
        /// </summary>
        public string Events { get { return this.flags; } }
    }

    public class SampleList : ObservableCollection<Sample>
    {
    }
}
