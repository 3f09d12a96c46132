/*
 * Writes every SPI decoder in the configuration to the project file as a "[DecoderSPI]" section of
 * key = value lines, after a '#' comment banner. WriteData walks definedDecodersList, keeps
 * entries whose Type is SPI, stores the current one in the decoder field and builds the section
 * from the Make methods, which all read that field. The layout matches what ReadSupport parses:
 * keys padded so '=' lines up, Name quoted, and lists joined by single spaces so each number reads
 * back as a separate value.
 */
using System;
using System.Linq;
using System.Windows;


namespace LogStormStudio.Ctrl.PrjFile
{
	class WriteDecoderSpi : WriteSection
	{
		LogStormStudio.Decoders.Wnd.SPI.DefinedDecoderSPI decoder;

		public override void WriteHeader()
		{
			// Each banner line starts with '#', which ReadSupport.IsComment treats as a comment
			// when the file is read back.
			msg  = "##############################\n";
			msg += "# SPI Decoders Configuration #\n";
			msg += "##############################\n";
			msg += "\n";

			file.Write(msg);
		}

		public override void WriteData()
		{
			for (int i = 0; i < configStore.definedDecodersList.Count; i++)
			{
				if (configStore.definedDecodersList[i].Type == (uint)LogStormStudio.Decoders.Wnd.DefinedDecoderTypes.SPI)
				{
					decoder = configStore.definedDecodersList[i] as LogStormStudio.Decoders.Wnd.SPI.DefinedDecoderSPI;

					msg  = "[DecoderSPI]\n";
					msg += MakeName();
					msg += MakeType();
					msg += MakeClockProbeNumber();
					msg += MakeClockSamplingEdge();
					msg += MakeSerialLineProbeNumbers();
					msg += MakeSerialOrder();
					msg += MakeSlaveSelectEnable();
					msg += MakeSlaveSelectProbeNumbers();
					msg += MakeSlaveSelectPolarity();
					msg += MakeIdleTimeEnable();
					msg += MakeIdleTimeValue();
					msg += MakeIdleTimeType();
					msg += MakeFrameSizeEnable();
					msg += MakeFrameSizeValue();
					// The blank line ends the section; each decoder's section is written to the
					// file separately.
					msg += "\n";

					file.Write(msg);
				}
			}
		}

		private string MakeName()
		{
			// Quoted so names containing spaces read back as one value.
			return "Name                = \"" + decoder.Name + "\"\n";
		}

		private string MakeType()
		{
			string Line = "Type                = ";

			// Only SPI entries reach here, so the value is SPI; a type outside the two cases would
			// leave the value empty.
			switch (decoder.Type)
			{
				case (uint)LogStormStudio.Decoders.Wnd.DefinedDecoderTypes.I2C:
					Line += "I2C";
					break;
				case (uint)LogStormStudio.Decoders.Wnd.DefinedDecoderTypes.SPI:
					Line += "SPI";
					break;
			}

			Line += "\n";

			return Line;
		}

		private string MakeClockProbeNumber()
		{
			return "ClockNr             = " + decoder.ProbeNrClock.ToString() + "\n";
		}

		private string MakeClockSamplingEdge()
		{
			string Line = "ClockEdge           = ";

			// An edge outside the two cases writes the key with no value.
			switch (decoder.ClockSamplingEdge)
			{
				case LogStormStudio.Decoders.Wnd.SPI.DefinedDecoderSPI.ClockEdges.Rising:
					Line += "Rising";
					break;
				case LogStormStudio.Decoders.Wnd.SPI.DefinedDecoderSPI.ClockEdges.Falling:
					Line += "Falling";
					break;
			}

			Line += "\n";

			return Line;
		}

		/// <summary>
		/// SerialLines [2, 3] gives "SerialLinesNr       = 2 3"; an empty list leaves nothing after
		/// '=', which reads back as no values.
		/// </summary>
		private string MakeSerialLineProbeNumbers()
		{
			string Line = "SerialLinesNr       = ";

			for (int i = 0; i < decoder.SerialLines.Count(); i++)
			{
				if (i != 0)
					Line += " ";

				Line += decoder.SerialLines[i].ToString();
			}

			Line += "\n";

			return Line;
		}

		private string MakeSerialOrder()
		{

			string Line = "SerialOrder         = ";

			switch (decoder.DecodingOrder)
			{
				case LogStormStudio.Decoders.Wnd.SPI.DefinedDecoderSPI.DecodingOrders.MSBitFirst:
					Line += "MSBitFirst";
					break;
				case LogStormStudio.Decoders.Wnd.SPI.DefinedDecoderSPI.DecodingOrders.LSBitFirst:
					Line += "LSBitFirst";
					break;
			}

			Line += "\n";

			return Line;
		}

		private string MakeSlaveSelectEnable()
		{
			string Line = "SlaveSelectEnable   = ";

			Line += decoder.SlaveSelectEnable ? "Enabled" : "Disabled";

			Line += "\n";

			return Line;
		}

		private string MakeSlaveSelectProbeNumbers()
		{
			string Line = "SlaveSelectLinesNr  = ";

			for (int i = 0; i < decoder.SlaveSelectLines.Count(); i++)
			{
				if (i != 0)
					Line += " ";

				Line += decoder.SlaveSelectLines[i].ToString();
			}

			Line += "\n";

			return Line;
		}

		private string MakeSlaveSelectPolarity()
		{
			string Line = "SlaveSelectPolarity = ";

			var polarity = decoder.SlaveSelectPolarity;
			// Any value other than ActiveLow is written as ActiveHigh.
			if (polarity == LogStormStudio.Decoders.Wnd.SPI.DefinedDecoderSPI.Polarity.ActiveLow)
			{
				Line += "ActiveLow";
			}
			else
			{
				Line += "ActiveHigh";
			}

			Line += "\n";

			return Line;
		}

		private string MakeIdleTimeEnable()
		{
			string Line = "IdleTimeEnable      = ";

			// Booleans are written as the words Enabled or Disabled.
			Line += decoder.IdleTimeEnable ? "Enabled" : "Disabled";

			Line += "\n";

			return Line;
		}

		private string MakeIdleTimeValue()
		{
			return "IdleTimeValue       = " + decoder.IdleTimeValue.ToString() + "\n";
		}

		private string MakeIdleTimeType()
		{
			string Line = "IdleTimeType        = ";

			switch (decoder.IdleTimeType)
			{
				case LogStormStudio.Decoders.Wnd.SPI.DefinedDecoderSPI.IdleTimeTypes.Samples:
					Line += "Samples";
					break;
				case LogStormStudio.Decoders.Wnd.SPI.DefinedDecoderSPI.IdleTimeTypes.TimeInNs:
					Line += "TimeInNs";
					break;
			}

			Line += "\n";

			return Line;
		}

		private string MakeFrameSizeEnable()
		{
			string Line = "FrameSizeEnable     = ";

			Line += decoder.FrameSizeEnable ? "Enabled" : "Disabled";

			Line += "\n";

			return Line;
		}

		private string MakeFrameSizeValue()
		{
			return "FrameSizeValue      = " + decoder.FrameSizeValue.ToString() + "\n";
		}
	}
}
