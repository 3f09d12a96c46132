/*
 * Writes the trigger part of the project file: WriteHeader emits a banner block, and WriteData
 * emits a [TrigCommonCfg] section of key = value lines taken from
 * configStore.trigger.triggerCommon. Each method hands its text to file in one Write.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace LogStormStudio.Ctrl.PrjFile
{
	public class WriteTriggerCommon : WriteSection
	{
		public override void WriteHeader()
		{
			msg  = "#########################\n";
			msg += "# Trigger Configuration #\n";
			msg += "#########################\n";
			msg += "\n";

			file.Write(msg);
		}

		public override void WriteData()
		{
			msg  = "[TrigCommonCfg]\n";
			msg += "Type        = " + TypeToString(configStore.trigger.triggerCommon.TriggerType) + "\n";
			msg += "NrOfSamples = " + configStore.trigger.triggerCommon.NumberOfSamples.ToString()		   + "\n";

			msg += "PreFetch    = " + configStore.trigger.triggerCommon.PreFetch.ToString() + "\n";
			msg += "PostFetch   = " + configStore.trigger.triggerCommon.PostFetch.ToString() + "\n";
			msg += "\n";

			file.Write(msg);
		}

		/// <summary>
		/// Maps the trigger type constant to its project-file name; any other value gives an empty
		/// string.
		/// </summary>
		private string TypeToString(uint type)
		{
			switch(type)
			{
				case Configuration.TriggerCommon.TRIGGER_TYPE_WHILE_VALID:	return "WhileValid";
				case Configuration.TriggerCommon.TRIGGER_TYPE_NR_OF_SAMPLES:	return "NrOfSamples";
				default:	return "";
			}
		}
	}
}
