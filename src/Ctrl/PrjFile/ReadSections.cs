/*
 * Reads a whole project file by looking for bracketed section headers and handing the stream to
 * the reader for that section name. Each section reader consumes lines up to the next header. The
 * lastReadWasSection flag carries a header that a reader already read into the next pass, so it is
 * dispatched rather than overwritten. ReadSupport.line and ReadSupport.LineNr are static, so all
 * readers share one current line and one counter.
 */
using LogStormStudio.Ctrl.Configuration;
using System;
using System.IO;
using System.Windows;

namespace LogStormStudio.Ctrl.PrjFile
{
    class ReadSections
    {
        public int Read(StreamReader file)
        {
            ReadLogging         readLogging = new ReadLogging();
            ReadTriggerCommon   readTrigCommon = new ReadTriggerCommon();
            ReadTriggerStart    readTrigStart = new ReadTriggerStart();
            ReadTriggerValidation readTrigVal = new ReadTriggerValidation();
            ReadTriggerStop     readTrigStop = new ReadTriggerStop();
            ReadProbeGroups     readProbeGroups = new ReadProbeGroups();
            ReadDecoderI2C      readDecI2C = null;
            readDecI2C = new ReadDecoderI2C();
            ReadDecoderSpi      readDecSpi = null;
            readDecSpi = new ReadDecoderSpi();
            ReadGTKWaveCfg      readGTK = new ReadGTKWaveCfg();
            ReadDebugModes      readDebugMode = new ReadDebugModes();
            string              section = "";
            bool                lastReadWasSection = false;
            // One flag is passed by ref to every section reader, so a value set while reading one
            // section is still set when later sections are read.
            bool                LoadResFile = false;

            // Resets the shared static counter before the first ReadLine of this file.
            ReadSupport.LineNr = -1;

            while (!file.EndOfStream)
            {
                if (!lastReadWasSection)
                {
                    // A new line is read only when the last section reader did not stop on a
                    // header; otherwise the header it stopped on would be lost before it is
                    // dispatched.
                    ReadSupport.ReadLine(file, false);
                }

                lastReadWasSection = false;

                if (!ReadSupport.IsEmpty(ReadSupport.line) && ReadSupport.IsSection(ReadSupport.line))
                {
                    char[] c = { '[', ']' };
                    // Trim strips the brackets from both ends, so "[LogCfg]" becomes "LogCfg". The
                    // switch then compares names exactly, including case.
                    section = ReadSupport.line.Trim(c);

                    switch (section)
                    {
                        case "LogCfg":
                            readLogging.Read(file, ref LoadResFile);
                            break;

                        case "TrigCommonCfg":
                            readTrigCommon.Read(file, ref LoadResFile);
                            break;

                        case "TrigStartCfg":
                            readTrigStart.Read(file, ref LoadResFile);
                            break;

                        case "TrigValCfg":
                            readTrigVal.Read(file, ref LoadResFile);
                            break;

                        case "TrigStopCfg":
                            readTrigStop.Read(file, ref LoadResFile);
                            break;

                        case "ProbeGroupsCfg":
                            readProbeGroups.Read(file, ref LoadResFile);
                            break;

                        case "DecoderI2C":
                            readDecI2C.Read(file, ref LoadResFile);
                            break;

                        case "DecoderSPI":
                            readDecSpi.Read(file, ref LoadResFile);
                            break;

                        case "GTKWaveCfg":
                            readGTK.Read(file, ref LoadResFile);
                            break;

                        case "DebugModes":
                            readDebugMode.Read(file, ref LoadResFile);
                            break;

                        // Blanking the line makes the IsSection test below false, so the next pass
                        // reads a fresh line. The lines of the unknown section are then read and
                        // dropped one by one until a header appears.
                        default:
                            //Unknown section, discard lines
                            ReadSupport.line = "";
                            break;
                    }
                    // True only when the section reader stopped on the next header rather than at
                    // the end of the stream.
                    lastReadWasSection = ReadSupport.IsSection(ReadSupport.line);
                }
            }
            // NO_ERR is returned whatever the section readers returned.
            return ReturnCodes.NO_ERR;
        }
    }
}
