using System;
using System.IO;
using LogStormStudio.Ctrl.Configuration;

namespace LogStormStudio.Ctrl.PrjFile
{
	/// <summary>
	/// Writes the whole project file in the order ReadSections reads it. The [LogCfg] section has
	/// no writer of its own and is written here; each other section by its writer.
	/// </summary>
	class WriteSections : WriteSection
	{
		public WriteSections()
		{
		}

		/// <summary>
		/// base.Write writes [LogCfg] through WriteHeader and WriteData below. The stream is not
		/// closed here; the caller keeps ownership of it.
		/// </summary>
		public new void Write(StreamWriter file)
		{
			base.Write(file);

			new WriteTriggerCommon().Write(file);
			new WriteTriggerStart().Write(file);
			new WriteTriggerValidation().Write(file);
			new WriteTriggerStop().Write(file);
			new WriteProbeGroups().Write(file);
			new WriteDecoderI2C().Write(file);
			new WriteDecoderSpi().Write(file);
			new WriteGTKWaveCfg().Write(file);
			new WriteDebugModes().Write(file);
		}

		public override void WriteHeader()
		{
			msg  = "#########################\n";
			msg += "# Logging Configuration #\n";
			msg += "#########################\n";
			msg += "\n";

			file.Write(msg);
		}

		/// <summary>
		/// The words are the ones ReadLogging maps back. The file version is always written as
		/// 1.0.
		/// </summary>
		public override void WriteData()
		{
			msg  = "[LogCfg]\n";
			msg += "PrjFileVer    = 1.0\n";
			msg += "LoggingType   = " + LoggingTypeToString(configStore.logging.LoggingType) + "\n";
			msg += "NrOfTriggers  = " + configStore.logging.NrOfTriggers.ToString() + " " + TriggersUnitToString(configStore.logging.TriggersUnit) + "\n";
			msg += "Duration      = " + configStore.logging.Duration.ToString() + " " + DurationUnitToString(configStore.logging.DurationUnit) + "\n";
			msg += "ClockSource   = " + ClockSourceToString(configStore.logging.ClockSource) + "\n";
			msg += "ClockDivision = " + configStore.logging.ClockDivision.ToString() + "\n";
			msg += "SplitSize     = " + configStore.logging.SplitSize.ToString() + " " + SplitSizeUnitToString(configStore.logging.SplitSizeUnit) + "\n";
			msg += "\n";

			file.Write(msg);
		}

		// In each of the following, a value with no case is written as an empty string.

		private string LoggingTypeToString(uint type)
		{
			switch (type)
			{
				case Logging.LOG_TYPE_NR_OF_TRIGGERS:	return "NrOfTriggers";
				case Logging.LOG_TYPE_FIXED_DURATION:	return "Duration";
				case Logging.LOG_TYPE_TILL_STOPPED:		return "Stopped";
				default:								return "";
			}
		}

		private string TriggersUnitToString(uint unit)
		{
			switch (unit)
			{
				case Logging.TRIGGERS_UNIT_GSAMPLES:	return "Gt";
				case Logging.TRIGGERS_UNIT_MSAMPLES:	return "Mt";
				case Logging.TRIGGERS_UNIT_KSAMPLES:	return "Kt";
				case Logging.TRIGGERS_UNIT_SAMPLES:		return "t";
				default:								return "";
			}
		}

		private string DurationUnitToString(uint unit)
		{
			switch (unit)
			{
				case Logging.DURATION_UNIT_DAYS:		return "d";
				case Logging.DURATION_UNIT_HOURS:		return "h";
				case Logging.DURATION_UNIT_MINUTES:		return "m";
				case Logging.DURATION_UNIT_SECONDS:		return "s";
				default:								return "";
			}
		}

		private string ClockSourceToString(uint source)
		{
			switch (source)
			{
				case Logging.CLOCK_SOURCE_INTERNAL:		return "Internal";
				case Logging.CLOCK_SOURCE_EXTERNAL:		return "External";
				default:								return "";
			}
		}

		private string SplitSizeUnitToString(uint unit)
		{
			switch (unit)
			{
				case Logging.SPLIT_SIZE_UNIT_GSAMPLES:	return "Gs";
				case Logging.SPLIT_SIZE_UNIT_MSAMPLES:	return "Ms";
				case Logging.SPLIT_SIZE_UNIT_KSAMPLES:	return "Ks";
				default:								return "";
			}
		}
	}
}
