/*
 * Reads the logging section of a project file into the main window's configuration store. Read
 * pulls one line at a time through ReadSupport, whose static line, field and values members carry
 * each parsed line. DecodeFields then dispatches on the field name to an Rd method that writes
 * configStore.logging. Reading stops at end of stream, at the next section header or at a nonzero
 * result. Every Rd method returns 0, so in practice only the stream end or a section header ends
 * the loop.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using LogStormStudio.Ctrl.Configuration;
using LogStormStudio.Wnd.Main;

namespace LogStormStudio.Ctrl.PrjFile
{
    class ReadLogging
	{
		MainWnd mainWnd;
		ConfigStore configStore;

        public int Read(StreamReader file, ref bool LoadResFile)
        {
            int MyRes = 0;
			// The store is taken from the main window on every call, so
			// Application.Current.MainWindow must already be a MainWnd or the cast throws.
			mainWnd = (MainWnd)Application.Current.MainWindow;
			configStore = mainWnd.configStore;

            bool NextSection = false;
            while ((file.EndOfStream == false) && (NextSection == false)&& (MyRes==0))
            {
				// Parses the next line; the results are read back from ReadSupport.line, field and
				// values.
				ReadSupport.ReadLine(file, true);

                if ((ReadSupport.IsEmpty(ReadSupport.line) == false) &&
                    (ReadSupport.IsComment(ReadSupport.line) == false) &&
                    (ReadSupport.IsSection(ReadSupport.line) == false) &&(MyRes==0))
                {
                    MyRes = DecodeFields();
                }

                // The section header that ends the loop has already been consumed and stays in
                // ReadSupport.line when Read returns.
                NextSection = ReadSupport.IsSection(ReadSupport.line);
            }
            return MyRes;
        }

        private int DecodeFields()
        {
            int MyRes = 0;
            // Field names not listed fall through, leave the configuration unchanged and return 0.
            switch (ReadSupport.field)
            {
				case "PrjFileVer":
					MyRes = RdPrjFileVer();
                    break;
                case "LoggingType":
                    MyRes = RdLoggingType();
                    break;
                case "NrOfTriggers":
                    MyRes = RdNrOfTriggers();
                    break;
                case "Duration":
                    MyRes = RdDuration();
                    break;
                case "ClockSource":
                    MyRes = RdClockSource();
                    break;
                case "ClockDivision":
                    MyRes = RdClockDivision();
                    break;
                case "SplitSize":
                    MyRes = RdSplitSize();
                    break;
            }
            return MyRes;
        }

		private int RdPrjFileVer()
		{
			// A field with no value leaves the stored version as it was.
			if(ReadSupport.values.Count < 1)
			{
                return 0;
			}
			
			uint IntPart = 0;
			uint DecPart = 0;
			string versionStr = ReadSupport.values[0].Data;
			
			// Packs the integer part into the upper 16 bits and the decimal part into the lower
			// 16; an integer part of 1 and a decimal part of 2 give 0x00010002.
			IntPart = ReadSupport.GetIntPartFromFloat(versionStr);
			IntPart <<= 16;
			IntPart &= 0xffff0000;

			DecPart = ReadSupport.GetDecPartFromFloat(versionStr);
			// The mask keeps a large decimal part from spilling into the integer half.
			DecPart &= 0xffff;

			configStore.logging.PrjFileVersion = IntPart | DecPart;
			
			return 0;
		}

        private int RdLoggingType()
        {
		    if(ReadSupport.values.Count < 1)
			{
                return 0;
			}
			// The match is exact; any other word selects the number-of-triggers type.
			switch(ReadSupport.values[0].Data)
			{
				case "Duration":
		            configStore.logging.LoggingType = Logging.LOG_TYPE_FIXED_DURATION;
					break;
				case "Stopped":
					configStore.logging.LoggingType = Logging.LOG_TYPE_TILL_STOPPED;
					break;
				default:
					configStore.logging.LoggingType = Logging.LOG_TYPE_NR_OF_TRIGGERS;
                    break;
			}
            return 0;
        }

        private int RdNrOfTriggers()
        {
		    if(ReadSupport.values.Count < 1)
			{
                return 0;
			}
            // uint.Parse throws on non-numeric or negative text and nothing here catches it. The
            // count is stored before the unit is checked, so a line without a unit keeps the
            // previous unit.
            configStore.logging.NrOfTriggers = uint.Parse(ReadSupport.values[0].Data, CultureInfo.InvariantCulture);

		    if(ReadSupport.values.Count < 2)
			{
                return 0;
			}
			// An unrecognised unit falls back to plain samples.
			switch(ReadSupport.values[1].Data)
			{
				case "Kt":
		            configStore.logging.TriggersUnit = Logging.TRIGGERS_UNIT_KSAMPLES;
					break;
				case "Mt":
		            configStore.logging.TriggersUnit = Logging.TRIGGERS_UNIT_MSAMPLES;
					break;
				case "Gt":
		            configStore.logging.TriggersUnit = Logging.TRIGGERS_UNIT_GSAMPLES;
					break;
				default:
		            configStore.logging.TriggersUnit = Logging.TRIGGERS_UNIT_SAMPLES;
                    break;
			}
            return 0;
        }

        private int RdDuration()
        {
   		    if(ReadSupport.values.Count < 1)
			{
                return 0;
			}
		    // Same pattern as the trigger count: the value is parsed first, and the unit changes
		    // only if a second value is present.
		    configStore.logging.Duration = uint.Parse(ReadSupport.values[0].Data, CultureInfo.InvariantCulture);

		    if(ReadSupport.values.Count < 2)
			{
                return 0;
			}
			// Unknown unit words fall back to seconds.
			switch(ReadSupport.values[1].Data)
			{
				case "m":
		            configStore.logging.DurationUnit = Logging.DURATION_UNIT_MINUTES;
					break;
				case "h":
		            configStore.logging.DurationUnit = Logging.DURATION_UNIT_HOURS;
					break;
				case "d":
		            configStore.logging.DurationUnit = Logging.DURATION_UNIT_DAYS;
					break;
				default:
		            configStore.logging.DurationUnit = Logging.DURATION_UNIT_SECONDS;
                    break;
			}
            return 0;
        }

        private int RdClockSource()
        {
		    if(ReadSupport.values.Count < 1)
			{
                return 0;
			}
            // Only the exact word "External" selects the external clock; anything else selects the
            // internal one.
            switch(ReadSupport.values[0].Data)
		    {
		        case "External":
			        configStore.logging.ClockSource = Logging.CLOCK_SOURCE_EXTERNAL;
			        break;

		        default:
			        configStore.logging.ClockSource = Logging.CLOCK_SOURCE_INTERNAL;
			        break;
		    }
            return 0;
        }

        private int RdClockDivision()
        {
		    if(ReadSupport.values.Count < 1)
			{
                return 0;
			}
            // A plain number with no unit field.
            configStore.logging.ClockDivision = uint.Parse(ReadSupport.values[0].Data, CultureInfo.InvariantCulture);
            return 0;
        }
        
        private int RdSplitSize()
        {
		    if(ReadSupport.values.Count < 1)
			{
                return 0;
			}
            configStore.logging.SplitSize = uint.Parse(ReadSupport.values[0].Data, CultureInfo.InvariantCulture);

		    if(ReadSupport.values.Count < 2)
			{
                return 0;
			}
			// Unlike the other unit switches, the fallback here is the middle (mega) unit, not the
			// smallest.
			switch(ReadSupport.values[1].Data)
			{
				case "Ks":
		            configStore.logging.SplitSizeUnit = Logging.SPLIT_SIZE_UNIT_KSAMPLES;
					break;
				case "Gs":
		            configStore.logging.SplitSizeUnit = Logging.SPLIT_SIZE_UNIT_GSAMPLES;
					break;
				default:
		            configStore.logging.SplitSizeUnit = Logging.SPLIT_SIZE_UNIT_MSAMPLES;
                    break;
			}
            return 0;
        }    
    }
}
