using static LogStormStudio.Ctrl.PrjFile.ReadSupport;
using System;
using LogStormStudio.Decoders.Wnd.I2C;

namespace LogStormStudio.Ctrl.PrjFile
{
	/// <summary>
	/// Reads the [DecoderI2C] blocks into configStore.definedDecodersList. One instance reads every
	/// block: "Name", the first key of a block, starts a new decoder and the later keys fill it.
	/// Type and unknown keys are ignored and return 0.
	/// </summary>
	internal class ReadDecoderI2C : ReadSection
	{
		private DefinedDecoderI2C decoder = null;

		//****************************************************************************
		
		public override int DecodeFields ()
		{
			switch (field)
			{
				case "Name":
					RdName();
					break;
				case "ProbeNrSCL":
					if (values.Count < 1) break;
					decoder.ProbeNrSCL = UInt32.Parse(values[0].Data);
					break;
				case "ProbeNrSDA":
					if (values.Count < 1) break;
					decoder.ProbeNrSDA = UInt32.Parse(values[0].Data);
					break;
				default:
					break;
			}
			return 0;
		}

		//****************************************************************************
		
		private void RdName()
		{
			decoder = new DefinedDecoderI2C();

			if (values.Count >= 1)
			{
				decoder.Name = values[0].Data;
			}

			configStore.definedDecodersList.Add(decoder);
		}
	}
}
