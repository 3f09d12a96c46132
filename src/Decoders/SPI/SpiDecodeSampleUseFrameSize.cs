/*
 * Splits SPI samples into transfers that end after a fixed number of bits. AddSampleCore runs a
 * two-state machine per sample: Idle waits for the first clock edge and records the transfer
 * start, and Transfer stores a data bit on each valid sampling edge. EndOfTransfer closes the
 * frame once frameSize bits are counted and the matching edge appears; the transfer and data
 * records are then finished together and the machine returns to Idle.
 */
using LogStormStudio.Decoders.Wnd.SPI;

namespace LogStormStudio.Decoders.SPI
{
    internal class SpiDecodeSampleUseFrameSize : SpiDecodeSample
    {
        enum State
        {
            Idle = 0,
            Transfer
        }

        State state = State.Idle;

        /// <summary>
        /// Records which clock edge opened the frame, so that EndOfTransfer can pick the edge that
        /// closes it.
        /// </summary>
        bool startWithDrivingClockEdge;


        public SpiDecodeSampleUseFrameSize(ref DefinedDecoderSPI definedDecoder, ref SpiFileTransfer spiFileTransfer, ref SpiFileData spiFileData)
             : base(ref definedDecoder, ref spiFileTransfer, ref spiFileData)
        {


        }

        public override void AddSampleCore()
        {
            do
            {
                decodeAgain = false;

                switch (state)
                {
                    case State.Idle:
                        if (DrivingClockEdge())
                        {
                            startWithDrivingClockEdge = true;
                            spiTransferInfo.StartOfTransfer(currentOffset);
                            state = State.Transfer;
                        }
                        else if (SamplingClkEdge())
                        {
                            // Starting on a sampling edge means that edge already carries the
                            // first bit, so the same sample is run again in Transfer state to
                            // store it.
                            startWithDrivingClockEdge = false;

                            // Ensure sample is decoded again for double clock
                            decodeAgain = true;

                            spiTransferInfo.StartOfTransfer(currentOffset);
                            state = State.Transfer;
                        }
                        break;

                    case State.Transfer:
                        // Bits are placed at bitCounter % 8, so the ninth bit, with bitCounter 8,
                        // goes to position 0 again.
                        if (SamplingClkEdge() && ValidData())
                        {
                            // Sample the bit
                            spiDataInfo.AddDataBit(ref currentDataBits, (byte)(bitCounter % 8));

                            // Increment data count
                            spiTransferInfo.IncrDataCntr();

                            // Count the bit
                            bitCounter++;
                        }

                        // For frameSize 8 started on a driving edge, the frame closes on the same
                        // sampling edge that stores the eighth bit; started on a sampling edge, it
                        // closes on the next driving edge. Since decodeAgain stays false here, the
                        // closing edge does not also start the next frame.
                        if (EndOfTransfer())
                        {
                            // Check if one or more bits have been transfered
                            if (bitCounter != 0)
                            {
                                // End last transfer
                                spiTransferInfo.EndOfTransfer(currentOffset);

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

        private bool EndOfTransfer()
        {
            return (
                bitCounter == frameSize
                &&
                (
                    (startWithDrivingClockEdge == false && DrivingClockEdge() == true)
                    ||
                    (startWithDrivingClockEdge == true && SamplingClkEdge() == true)
                )
                );
        }
    }
}
