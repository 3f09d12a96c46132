/*
 * Decodes SPI from a stream of samples that the caller feeds in order through AddSample. The
 * constructor sizes the bit arrays from the decoder's serial and slave select line counts, builds
 * the transfer and data info objects over the two output files, then calls Reset. Each sample
 * after the first runs the subclass's AddSampleCore with both current and last values; afterwards
 * the current values become the last. Done flushes an open transfer and closes both files. Reset
 * clears the decode state but does not touch the files.
 */
using System.Collections;
using LogStormStudio.Decoders.Wnd.SPI;

namespace LogStormStudio.Decoders.SPI
{
    /// <summary>
    /// Base of the SPI decode strategies. AddSample keeps the current and the last clock, data and
    /// slave select values, and each strategy decodes them in AddSampleCore.
    /// </summary>
    internal abstract class SpiDecodeSample
    {
        protected DefinedDecoderSPI definedDecoder;
        protected SpiTransferInfo spiTransferInfo;
        protected SpiDataInfo spiDataInfo;

        private SpiFileTransfer spiFileTransfer;
        private SpiFileData spiFileData;

        protected bool decodeAgain;

        /// <summary>
        /// True after Reset, so the first sample has no previous clock to compare and can never
        /// count as an edge.
        /// </summary>
        private bool firstSample;
        private bool currentClk;
        private bool lastClk;

        /// <summary>
        /// Holds one bit per serial line; the slave select arrays hold one bit per slave select
        /// line.
        /// </summary>
        protected BitArray currentDataBits;
        protected BitArray currentSlaveSelectBits;
        protected BitArray lastSlaveSelectBits;

        protected uint bitCounter;
        /// <summary>
        /// Copied once here, so later edits to FrameSizeValue are not seen by this instance.
        /// </summary>
        protected uint frameSize;
        protected uint currentOffset;
        /// <summary>
        /// The level that counts as selected on a slave select line.
        /// </summary>
        protected bool activeHigh;

        public SpiDecodeSample(ref DefinedDecoderSPI definedDecoder, ref SpiFileTransfer spiFileTransfer, ref SpiFileData spiFileData)
        {
            this.definedDecoder = definedDecoder;
            this.spiFileTransfer = spiFileTransfer;
            this.spiFileData = spiFileData;

            spiTransferInfo = new SpiTransferInfo(ref spiFileTransfer, (uint)definedDecoder.SerialLines.Count, (uint)definedDecoder.SlaveSelectLines.Count);
            spiDataInfo = new SpiDataInfo(ref spiFileData, (uint)definedDecoder.SerialLines.Count, definedDecoder.DecodingOrder == DefinedDecoderSPI.DecodingOrders.MSBitFirst);

            currentDataBits = new BitArray(definedDecoder.SerialLines.Count);
            currentSlaveSelectBits = new BitArray(definedDecoder.SlaveSelectLines.Count);
            lastSlaveSelectBits = new BitArray(definedDecoder.SlaveSelectLines.Count);

            frameSize = definedDecoder.FrameSizeValue;
            activeHigh = definedDecoder.SlaveSelectPolarity == DefinedDecoderSPI.Polarity.ActiveHigh;

            // Must run after the arrays and info objects exist, because it clears them.
            Reset();
        }

        public abstract void AddSampleCore();

        /// <summary>
        /// The values are copied, because the caller reuses its arrays for the next sample. The
        /// first sample only sets the last values.
        /// </summary>
        public void AddSample(bool clk, ref BitArray dataBits, ref BitArray slaveSelectBits, uint offset)
        {
            currentClk = clk;
            // The existing array is cleared and then ORed with the input, copying it without
            // allocating; BitArray.Or throws if the lengths differ, so the caller's arrays must
            // match the line counts.
            currentDataBits.SetAll(false);
            currentDataBits.Or(dataBits);
            currentSlaveSelectBits.SetAll(false);
            currentSlaveSelectBits.Or(slaveSelectBits);
            currentOffset = offset;

            if (firstSample)
            {
                firstSample = false;
            }
            else
            {
                AddSampleCore();
            }

            // Saved after the core has run so that the core still sees the previous sample as
            // last; for example, clock false then true gives a rising edge on the second sample.
            lastClk = currentClk;
            lastSlaveSelectBits.SetAll(false);
            lastSlaveSelectBits.Or(currentSlaveSelectBits);
        }

        public void Reset()
        {
            spiTransferInfo.Clear();
            spiDataInfo.Clear();
            firstSample = true;
            currentClk = false;
            lastClk = false;
            currentDataBits.SetAll(false);
            currentSlaveSelectBits.SetAll(false);
            lastSlaveSelectBits.SetAll(false);
            currentOffset = 0;
            bitCounter = 0;
            decodeAgain = false;
        }

        /// <summary>
        /// Writes a transfer still open at the end of the samples, then closes both files.
        /// </summary>
        public void Done()
        {
            spiTransferInfo.TransferDone();
            spiDataInfo.Done();
            spiFileTransfer.Close();
            spiFileData.Close();
        }

        /// <summary>
        /// Compares last and current clock; for Rising this is true only on a false-to-true step.
        /// </summary>
        protected bool SamplingClkEdge()
        {
            if (definedDecoder.ClockSamplingEdge == DefinedDecoderSPI.ClockEdges.Rising)
            {
                return !lastClk && currentClk;
            }

            return lastClk && !currentClk;
        }

        /// <summary>
        /// Always the opposite edge of the one SamplingClkEdge reports.
        /// </summary>
        protected bool DrivingClockEdge()
        {
            if (definedDecoder.ClockSamplingEdge == DefinedDecoderSPI.ClockEdges.Rising)
            {
                return lastClk && !currentClk;
            }

            return !lastClk && currentClk;
        }

        /// <summary>
        /// With slave select enabled, data counts only while at least one select line is at its
        /// active level.
        /// </summary>
        protected bool ValidData()
        {
            if (!definedDecoder.SlaveSelectEnable)
            {
                return true;
            }

            // With slave select enabled but no select lines, the loop never runs and no data is
            // valid.
            for (int line = 0; line < currentSlaveSelectBits.Count; line++)
            {
                // Active high counts a line at true as selected; active low counts a line at
                // false.
                if (currentSlaveSelectBits[line] == activeHigh)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
