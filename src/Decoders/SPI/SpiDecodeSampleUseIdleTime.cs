using LogStormStudio.Decoders.Wnd.SPI;

namespace LogStormStudio.Decoders.SPI
{
    /// <summary>
    /// Decodes transfers bounded by clock idle time: a transfer opens at the first clock edge and
    /// closes once no clock edge came for the idle time; it then ends at its last clock edge.
    /// </summary>
    internal class SpiDecodeSampleUseIdleTime : SpiDecodeSample
    {
        enum State
        {
            Idle = 0,
            Transfer
        }

        State state = State.Idle;

        /// <summary>
        /// Idle time in samples.
        /// </summary>
        uint idleSamples;

        uint lastClockEdgeOffset;


        public SpiDecodeSampleUseIdleTime(ref DefinedDecoderSPI definedDecoder, ref SpiFileTransfer spiFileTransfer, ref SpiFileData spiFileData, uint samplingPeriod)
             : base(ref definedDecoder, ref spiFileTransfer, ref spiFileData)
        {
            // A time in ns is turned into samples, e.g. 1000 ns at 10 ns per sample gives 100.
            if (definedDecoder.IdleTimeType == DefinedDecoderSPI.IdleTimeTypes.TimeInNs)
            {
                idleSamples = definedDecoder.IdleTimeValue / samplingPeriod;
            }
            else
            {
                idleSamples = definedDecoder.IdleTimeValue;
            }
        }

        public override void AddSampleCore()
        {
            do
            {
                decodeAgain = false;

                switch (state)
                {
                    case State.Idle:
                        if (DrivingClockEdge() || SamplingClkEdge())
                        {
                            // A sampling edge is decoded again in Transfer, so its bit is sampled.
                            decodeAgain = SamplingClkEdge();

                            lastClockEdgeOffset = currentOffset;
                            spiTransferInfo.StartOfTransfer(currentOffset);
                            state = State.Transfer;
                        }
                        break;

                    case State.Transfer:
                        if (SamplingClkEdge() || DrivingClockEdge())
                        {
                            if (SamplingClkEdge() && ValidData())
                            {
                                // Sample the bit
                                spiDataInfo.AddDataBit(ref currentDataBits, (byte)(bitCounter % 8));

                                // Increment data count
                                spiTransferInfo.IncrDataCntr();

                                // Count the bit
                                bitCounter++;
                            }

                            lastClockEdgeOffset = currentOffset;
                        }
                        // No clock edge for the idle time, e.g. idle time 100 and last edge at 50
                        // closes the transfer at sample 150.
                        else if (currentOffset - lastClockEdgeOffset >= idleSamples)
                        {
                            // Check if one or more bits have been transfered
                            if (bitCounter != 0)
                            {
                                // End at the last clock edge
                                spiTransferInfo.EndOfTransfer(lastClockEdgeOffset);

                                // Store transfer
                                spiTransferInfo.TransferDone();

                                // Store data
                                spiDataInfo.TransferDone();

                                // Reset bit counter
                                bitCounter = 0;
                            }

                            // Go to idle
                            state = State.Idle;
                        }
                        break;
                }

            } while (decodeAgain);
        }
    }
}
