using static LogStormStudio.Ctrl.PrjFile.ReadSupport;
using System;
using System.Collections.Generic;
using LogStormStudio.Decoders.Wnd.SPI;

namespace LogStormStudio.Ctrl.PrjFile
{
	/// <summary>
	/// Reads the [DecoderSPI] blocks into configStore.definedDecodersList. One instance reads every
	/// block: "Name", the first key of a block, starts a new decoder and the later keys fill it.
	/// A word that is not recognised keeps the decoder's default; Type and unknown keys are
	/// ignored. Every key returns 0.
	/// </summary>
	internal class ReadDecoderSpi : ReadSection
	{
		private DefinedDecoderSPI decoder = null;

		//****************************************************************************
		
		public override int DecodeFields ()
		{
			switch (field)
			{
				case "Name":
					RdName();
					break;
				case "ClockNr":
					if (values.Count < 1) break;
					decoder.ProbeNrClock = UInt32.Parse(values[0].Data);
					break;
				case "ClockEdge":
					if (values.Count < 1) break;
					if (values[0].Data == "Rising") decoder.ClockSamplingEdge = DefinedDecoderSPI.ClockEdges.Rising;
					if (values[0].Data == "Falling") decoder.ClockSamplingEdge = DefinedDecoderSPI.ClockEdges.Falling;
					break;
				case "SerialLinesNr":
					decoder.SerialLines = RdProbeNumbers();
					break;
				case "SerialOrder":
					if (values.Count < 1) break;
					if (values[0].Data == "MSBitFirst") decoder.DecodingOrder = DefinedDecoderSPI.DecodingOrders.MSBitFirst;
					if (values[0].Data == "LSBitFirst") decoder.DecodingOrder = DefinedDecoderSPI.DecodingOrders.LSBitFirst;
					break;
				case "SlaveSelectEnable":
					decoder.SlaveSelectEnable = RdEnabled(decoder.SlaveSelectEnable);
					break;
				case "SlaveSelectLinesNr":
					decoder.SlaveSelectLines = RdProbeNumbers();
					break;
				case "SlaveSelectPolarity":
					if (values.Count < 1) break;
					if (values[0].Data == "ActiveHigh") decoder.SlaveSelectPolarity = DefinedDecoderSPI.Polarity.ActiveHigh;
					if (values[0].Data == "ActiveLow") decoder.SlaveSelectPolarity = DefinedDecoderSPI.Polarity.ActiveLow;
					break;
				case "IdleTimeEnable":
					decoder.IdleTimeEnable = RdEnabled(decoder.IdleTimeEnable);
					break;
				case "IdleTimeValue":
					if (values.Count < 1) break;
					decoder.IdleTimeValue = UInt32.Parse(values[0].Data);
					break;
				case "IdleTimeType":
					if (values.Count < 1) break;
					if (values[0].Data == "Samples") decoder.IdleTimeType = DefinedDecoderSPI.IdleTimeTypes.Samples;
					if (values[0].Data == "TimeInNs") decoder.IdleTimeType = DefinedDecoderSPI.IdleTimeTypes.TimeInNs;
					break;
				case "FrameSizeEnable":
					decoder.FrameSizeEnable = RdEnabled(decoder.FrameSizeEnable);
					break;
				case "FrameSizeValue":
					if (values.Count < 1) break;
					decoder.FrameSizeValue = UInt32.Parse(values[0].Data);
					break;
				default:
					break;
			}
			return 0;
		}

		//****************************************************************************
		
		private void RdName()
		{
			decoder = new DefinedDecoderSPI();

			if (values.Count >= 1)
			{
				decoder.Name = values[0].Data;
			}

			configStore.definedDecodersList.Add(decoder);
		}

		//****************************************************************************
		
		/// <summary>
		/// One probe number per value, e.g. "3 5" gives {3, 5}; no value gives an empty list.
		/// </summary>
		private List<UInt32> RdProbeNumbers()
		{
			List<UInt32> lines = new List<UInt32>();

			for (int i = 0; i < values.Count; i++)
			{
				lines.Add(UInt32.Parse(values[i].Data));
			}
			return lines;
		}

		//****************************************************************************
		
		/// <summary>
		/// "Enabled" gives true, "Disabled" false; no value or another word keeps current.
		/// </summary>
		private bool RdEnabled(bool current)
		{
			if (values.Count < 1)
			{
				return current;
			}

			switch (values[0].Data)
			{
				case "Enabled":
					return true;
				case "Disabled":
					return false;
				default:
					return current;
			}
		}
	}
}
