/*
 * Decodes SPI samples into transfers that are framed by the slave select lines, using a two-state
 * machine that AddSampleCore advances once per sample. In Idle it waits for any select line to
 * enter its active level; it then records which lines did so and the start offset. In Transfer it
 * adds one data bit for each sampling clock edge with valid data and notes driving edges. When any
 * select line leaves its active level, it closes the transfer, provided at least one bit was
 * collected. The decodeAgain flag, which EndOfTransfer also sets, re-runs the loop so that one
 * sample can be handled by both states.
 */
using LogStormStudio.Decoders.Wnd.SPI;

namespace LogStormStudio.Decoders.SPI
{
	internal class SpiDecodeSampleUseSlaveSelect : SpiDecodeSample
	{
		private enum State
		{
			Idle,
			Transfer,
		}

		private State state;
		/// <summary>
		/// Offset of the latest driving clock edge; it is used as the end offset when no sampling
		/// edge has followed it.
		/// </summary>
		private uint lastDrivingEdgeOffset;
		/// <summary>
		/// True when the most recent clock edge in the transfer was a sampling edge that stored a
		/// bit.
		/// </summary>
		private bool detectedSamplingEdge;

		public SpiDecodeSampleUseSlaveSelect(ref DefinedDecoderSPI definedDecoder, ref SpiFileTransfer spiFileTransfer, ref SpiFileData spiFileData)
			: base(ref definedDecoder, ref spiFileTransfer, ref spiFileData)
		{
		}

		public override void AddSampleCore()
		{
			// this loop is used, when we have to check two states in the same call
			do
			{
				decodeAgain = false;
				switch (state)
				{
					case State.Idle:
						{
							if (StartOfTransfer())
							{
								detectedSamplingEdge = false;
								spiTransferInfo.StartOfTransfer(currentOffset);
								// A sampling edge on the same sample that starts the transfer must
								// still be handled, so the Transfer state is re-run on it, unless
								// this sample also ended a transfer, which already took the bit.
								decodeAgain = SamplingClkEdge() && !EndOfTransfer();
								state = State.Transfer;
							}
							break;
						}
					case State.Transfer:
						{
							if (SamplingClkEdge())
							{
								if (ValidData())
								{
									// The bit position inside the current byte comes from
									// bitCounter % 8. For example, bitCounter 10 writes bit 2 of
									// the third byte.
									spiDataInfo.AddDataBit(ref currentDataBits, (byte)(bitCounter % 8));
									spiTransferInfo.IncrDataCntr();
									detectedSamplingEdge = true;
									bitCounter++;
								}
							}
							else if (DrivingClockEdge())
							{
								lastDrivingEdgeOffset = currentOffset;
								detectedSamplingEdge = false;
							}
							// EndOfTransfer sets decodeAgain when it returns true. After the state
							// drops back to Idle, the same sample is checked again, so a select
							// line that goes active on that sample starts a new transfer at once.
							if (EndOfTransfer())
							{
								// A transfer that ended without any stored bit is dropped: the
								// state returns to Idle, and neither TransferDone nor
								// EndOfTransfer is called.
								if (bitCounter != 0)
								{
									uint offset = 
										detectedSamplingEdge ? 
										currentOffset :
										lastDrivingEdgeOffset;
									// only write data if a valid sampling edge has been received before
									spiTransferInfo.EndOfTransfer(offset);
									spiTransferInfo.TransferDone();
									spiDataInfo.TransferDone();
									bitCounter = 0;
								}
								state = State.Idle;
							}
							break;
						}
				}
			} while (decodeAgain);
		}

		/// <summary>
		/// Checks every select line and marks each line that has just become active in
		/// ActiveSlaveSelectBits, so several lines can start together on one sample. The inherited
		/// activeHigh picks which edge counts as a start.
		/// </summary>
		private bool StartOfTransfer()
		{
			bool startOfTransfer = false;

			if (activeHigh)
			{
				for (int line = 0; line < currentSlaveSelectBits.Count; line++)
				{
					if (!lastSlaveSelectBits[line] && currentSlaveSelectBits[line])
					{
						spiTransferInfo.ActiveSlaveSelectBits.Set(line, true);
						startOfTransfer = true;
					}
				}
			}
			else
			{
				for (int line = 0; line < currentSlaveSelectBits.Count; line++)
				{
					if (lastSlaveSelectBits[line] && !currentSlaveSelectBits[line])
					{
						spiTransferInfo.ActiveSlaveSelectBits.Set(line, true);
						startOfTransfer = true;
					}
				}
			}
			return startOfTransfer;
		}

		/// <summary>
		/// Stops at the first line that leaves its active level, taking the polarity straight from
		/// definedDecoder. It also sets decodeAgain to its result as a side effect.
		/// </summary>
		private bool EndOfTransfer()
		{
			bool activeHigh = definedDecoder.SlaveSelectPolarity == DefinedDecoderSPI.Polarity.ActiveHigh;
			bool endOfTransfer = false;

			if (activeHigh)
			{
				for (int line = 0; line < currentSlaveSelectBits.Count; line++)
				{
					if (lastSlaveSelectBits[line] && !currentSlaveSelectBits[line])
					{
						endOfTransfer = true;
						break;
					}
				}
			}
			else
			{
				for (int line = 0; line < currentSlaveSelectBits.Count; line++)
				{
					if (!lastSlaveSelectBits[line] && currentSlaveSelectBits[line])
					{
						endOfTransfer = true;
						break;
					}
				}

			}
			decodeAgain = endOfTransfer;
			return endOfTransfer;
		}
	}
}
