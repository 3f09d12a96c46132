/*
 * Two section writers built on the WriteTrigger base: one writes the trigger validation pattern as
 * "[TrigValCfg]" and the other writes the trigger start pattern as "[TrigStartCfg]". Each section
 * has the same three keys, Enable, TrigMask and Sensitivity. The mask and sensitivity text comes
 * from the inherited TriggerMaskToString and SensitivityToString helpers, so both sections format
 * these values the same way.
 */
using System;
using System.Windows;

namespace LogStormStudio.Ctrl.PrjFile
{
	//
	// Trigger validation configuration
	//
	internal class WriteTriggerValidation : WriteTrigger
	{
		public override void WriteHeader()
		{
			msg = "####################################\n";
			msg += "# Trigger Validation Configuration #\n";
			msg += "####################################\n";
			msg += "\n";

			file.Write(msg); 
		}

		public override void WriteData()
		{
			msg = "[TrigValCfg]\n";
			// Reads configStore.trigger.triggerPatternValid, the validation pattern; the start
			// section below reads triggerPatternStart.
			msg += "Enable"      + "      = " + configStore.trigger.triggerPatternValid.Enable.ToString() + "\n";
			msg += "TrigMask"    + "    = " + TriggerMaskToString(configStore.trigger.triggerPatternValid.Mask) + "\n";
			msg += "Sensitivity" + " = " + SensitivityToString(configStore.trigger.triggerPatternValid.Sensitivity) + "\n";
			msg += "\n";
			
			file.Write(msg); 
		}

		/// <summary>
		/// Maps the two known trigger types to their tokens; any other value gives an empty string.
		/// </summary>
		private String TypeToString(UInt32 type)
		{
			switch (type)
			{
				case Configuration.TriggerCommon.TRIGGER_TYPE_WHILE_VALID:
					{
						return "WhileValid";
					}
				case Configuration.TriggerCommon.TRIGGER_TYPE_NR_OF_SAMPLES:
					{
						return "NrOfSamples";
					}
				default:
					return "";
			}
		}
	}

	//
	// Trigger start configuration
	//
	internal class WriteTriggerStart : WriteTrigger
	{
		public override void WriteHeader()
		{
			msg = "###############################\n";
			msg += "# Trigger Start Configuration #\n";
			msg += "###############################\n";
			msg += "\n";

			file.Write(msg); 
		}

		public override void WriteData()
		{
			msg = "[TrigStartCfg]\n";
			msg += "Enable"      + "      = " + configStore.trigger.triggerPatternStart.Enable.ToString() + "\n";
			msg += "TrigMask"    + "    = " + TriggerMaskToString(configStore.trigger.triggerPatternStart.Mask) + "\n";
			msg += "Sensitivity" + " = " + SensitivityToString(configStore.trigger.triggerPatternStart.Sensitivity) + "\n";
			msg += "\n";
			
			file.Write(msg); 
		}
	}
}
