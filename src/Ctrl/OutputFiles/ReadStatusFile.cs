/*
 * Parses a status file into a StatusInfo, one line at a time, through the static ReadSupport state
 * (line, field, values) that each ReadLine call refreshes. A section header other than Status
 * stops parsing and makes the result -1. Recognised keys fill the matching StatusInfo field, and
 * other keys are ignored. Any exception while opening or parsing is shown in a message box, and
 * the result then stays 0.
 */
using LogStormStudio.Ctrl.PrjFile;
using System;
using System.IO;
using System.Windows;

namespace LogStormStudio.Ctrl.OutputFiles
{
    class ReadStatusFile
    {
        public int ReadFile(string statusFile, ref StatusInfo statusInfo)
        {
            int res = 0;

            try
            {
                // FileShare.ReadWrite lets the file be opened while another handle still has it
                // open for writing.
                using (FileStream fileStream = new FileStream(statusFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader file = new StreamReader(fileStream))
                    {
                        while (!file.EndOfStream)
                        {
                            ReadSupport.ReadLine(file, true);

                            /* Check if the line is a section */
                            if (ReadSupport.IsSection(ReadSupport.line))
                            {
                                // Trim removes brackets from both ends, so "[Status]" compares as
                                // "Status".
                                if (ReadSupport.line.Trim("[]".ToCharArray()) != "Status")
                                {
                                    res = -1;
                                    break;
                                }
                                continue;
                            }
                            switch (ReadSupport.field)
                            {
                                case "Time":
                                    statusInfo.Time = ReadSupport.values[0].Data;
                                    break;

                                case "Samples":
                                    // A value that Convert cannot parse throws into the outer
                                    // catch, which ends reading and shows the error.
                                    statusInfo.NrOfSamples = Convert.ToUInt64(ReadSupport.values[0].Data);
                                    break;

                                case "Runs":
                                    statusInfo.Runs = ReadSupport.values[0].Data;
                                    break;

                                case "Overflows":
                                    statusInfo.OverFlows = Convert.ToUInt64(ReadSupport.values[0].Data);
                                    break;

                                case "OutputFiles":
                                    try
                                    {
                                        statusInfo.NrOutputFiles = Convert.ToUInt32(ReadSupport.values[0].Data);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    break;
                            }
                        }
                        file.Close();
                    }
                    fileStream.Close();
                }
            }
            catch (Exception ex)
            {
                string msg = "Failed to open status file ";
                msg += statusFile;
                msg += "\n\n" + ex.Message;

                MessageBox.Show(msg, "Status File Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return res;
        }
    }
}
