/*
 * Decodes the common trigger section of a project file. It routes each field name to a reader that
 * stores the first value into configStore.trigger.triggerCommon. An empty value list or an unknown
 * field changes nothing. Each path returns 0 unless a parse throws.
 */
using static LogStormStudio.Ctrl.PrjFile.ReadSupport;
using System;

namespace LogStormStudio.Ctrl.PrjFile 
{
	internal class ReadTriggerCommon : ReadTrigger
	{
		//****************************************************************************
		
		public override int DecodeFields ()
		{
		int  serr = 0;

			// Names must match exactly; any other field falls through and returns 0 with the
			// configuration untouched.
			switch (field)
			{
				case "Type":
					serr = RdType();
					break;
				case "NrOfSamples":
					serr = RdNrOfSamples();
					break;
				case "PreFetch":
					serr = RdPreFetch();
					break;
				case "PostFetch":
					serr = RdPostFetch();
					break;
				default:
					break;
			}
			return serr;
		}
		
		//****************************************************************************
		
		public int RdType()
		{
			if (values.Count < 1)
			{
				return 0;
			}
			// Type names other than these two leave TriggerType unchanged.
			switch (values[0].Data)
			{
				case "WhileValid":
					configStore.trigger.triggerCommon.TriggerType = Configuration.TriggerCommon.TRIGGER_TYPE_WHILE_VALID;
					break;
				case "NrOfSamples":
					configStore.trigger.triggerCommon.TriggerType = Configuration.TriggerCommon.TRIGGER_TYPE_NR_OF_SAMPLES;
					break;
				default:
					break;
			}
			return 0;
		}
		
		//****************************************************************************
		
		private int RdNrOfSamples()
		{
			if (values.Count < 1)
			{
				return 0;
			}
			// UInt64.Parse throws on text that is not a non-negative integer or is above
			// UInt64.MaxValue. Nothing here catches the exception, so it reaches the caller of
			// DecodeFields.
			configStore.trigger.triggerCommon.NumberOfSamples = UInt64.Parse(values[0].Data);
			return 0;
		}
		
		//****************************************************************************
		
		private int RdPreFetch()
		{
			if (values.Count < 1)
			{
				return 0;
			}
			configStore.trigger.triggerCommon.PreFetch = UInt64.Parse(values[0].Data);
			return 0;
		}
		
		//****************************************************************************
		
		private int RdPostFetch()
		{
			if (values.Count < 1)
			{
				return 0;
			}
			configStore.trigger.triggerCommon.PostFetch = UInt64.Parse(values[0].Data);
			return 0;
		}
	}
}
