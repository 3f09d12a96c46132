/*
 * Holds the readers shared by the trigger sections of a project file, each taking the first parsed
 * value of the current entry. When there is no value or the text is not recognised, the ref
 * argument keeps its old value. Every reader returns 0.
 */
using static LogStormStudio.Ctrl.PrjFile.ReadSupport;
namespace LogStormStudio.Ctrl.PrjFile
{
	internal class ReadTrigger : ReadSection
	{
		//****************************************************************************
		
		public int RdEnable (ref bool enable)
		{
			if (values.Count == 0)
			{
				return 0;
			}

			// Matching is case-sensitive, so "true" leaves enable as it was.
			switch (values[0].Data)
			{
				case "False":
					enable = false;
					break;
				case "True":
					enable = true;
					break;
				default:
					break;
			}
			return 0;
		}

		//****************************************************************************
		
		public int RdTrigMask (ref uint mask)
		{
			if (values.Count == 0)
			{
				return 0;
			}

			switch (values[0].Data)
			{
				case "AND":
					mask = Configuration.TriggerPattern.MASK_AND;
					break;
				case "OR":
					mask = Configuration.TriggerPattern.MASK_OR;
					break;
				default:
					break;
			}
			return 0;
		}

		//****************************************************************************
		
		public int RdSensitivity (ref uint[] sensitivity)
		{
			if (values.Count == 0)
			{
				return 0;
			}

			uint  sens = 0;

			// Reads one character per slot, so the text must be at least sensitivity.Length long.
			// Slots fill in reverse: with 4 slots and "RFXH", 'R' goes to slot 3 and 'H' to slot
			// 0.
			for (int i = 0; i < sensitivity.Length; i++)
			{
				switch (values[0].Data[i])
				{
					case 'X':
						sens = Configuration.TriggerPattern.SENSITIVITY_DONT_CARE;
						break;
					case 'R':
						sens = Configuration.TriggerPattern.SENSITIVITY_RISING;
						break;
					case 'F':
						sens = Configuration.TriggerPattern.SENSITIVITY_FALLING;
						break;
					case 'T':
						sens = Configuration.TriggerPattern.SENSITIVITY_TOGGLE;
						break;
					case 'H':
						sens = Configuration.TriggerPattern.SENSITIVITY_HIGH;
						break;
					case 'L':
						sens = Configuration.TriggerPattern.SENSITIVITY_LOW;
						break;
					// Because sens is declared outside the loop, an unknown character repeats the
					// previous character's setting, or 0 when it comes first.
					default:
						break;
				}
				sensitivity[sensitivity.Length - 1 - i] = sens;
			}
			return 0;
		}
	}
}
