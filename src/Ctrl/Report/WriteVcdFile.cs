/*
 * Converts a range of recorded samples from the run's .dat files into a VCD file that GTKWave can
 * load. All setters need to be called before WriteFile. WriteFile finds the selected groups,
 * writes the header, then reads the samples in order, writing a time line followed by only the
 * values that changed. With an I2C decoder, reading starts at sample 1 so the decoder's trace
 * state is known when the range begins. Cancel sets a flag that is checked before each sample,
 * which makes WriteFile stop and return -1.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using LogStormStudio.Ctrl.Configuration;
using LogStormStudio.Decoders;
using LogStormStudio.Decoders.I2C;
using LogStormStudio.Decoders.Wnd;
using LogStormStudio.Decoders.Wnd.I2C;
using LogStormStudio.Uc.Result;

namespace LogStormStudio.Ctrl.Report
{
    /// <summary>
    /// Writes the samples of a run as a VCD file for GTKWave: one variable per selected probe
    /// group, optionally the raw samples and the sample numbers, and for an I2C decoder its label
    /// and transfer number traces. Runs on a worker thread; the progress bar is updated through
    /// the dispatcher.
    /// </summary>
    public class WriteVcdFile
    {
        public const string FILE_NAME = "tmp";
        public const string RAW_SAMPLES_NAME = "raw_samples";
        public const string SAMPLE_NUMBERS_NAME = "sample_numbers";
        public const string I2C_TRANSFER_NR_SUFFIX = "_transfer_nr";
        public const uint SAMPLE_NUMBERS_WIDTH = 32;

        /// <summary>
        /// Identifier codes of the raw-sample and sample-number variables; group variables use "g"
        /// plus their index, so the codes stay distinct.
        /// </summary>
        private const string RAW_SAMPLES_ID = "r";
        private const string SAMPLE_NUMBERS_ID = "n";
        /// <summary>
        /// The I2C trace writer puts these ids after its values (SetPrefixes).
        /// </summary>
        private const char I2C_TRANSFER_NR_ID = 'T';
        private const char I2C_TRANSFER_ID = '*';

        private MainWnd mw;
        /// <summary>
        /// Multiplied by a sample's offset from firstSample to give its VCD time stamp.
        /// </summary>
        private uint time;
        private DefinedDecoder decoder = null;
        private string datFileDir = "";
        private string projectName = "";
        private ulong samplesPerDataFile;
        private string scope = "";
        private uint firstSample;
        private uint lastSample;
        private bool saveRawSamples = false;
        private bool saveSampleNumbers = false;
        private ProgressBar progressBar = null;
        /// <summary>
        /// Starts at 0, so the first 0 % of a run causes no UI call.
        /// </summary>
        private uint lastProgress = 0;
        private bool cancel = false;

        public WriteVcdFile(MainWnd mw)
        {
            this.mw = mw;
        }

        /// <summary>
        /// Nanoseconds between two samples.
        /// </summary>
        public void SetTime(uint time)
        {
            this.time = time;
        }

        public void SetDecoder(DefinedDecoder decoder)
        {
            this.decoder = decoder;
        }

        public void SetDatFileDir(string datFileDir)
        {
            this.datFileDir = datFileDir;
        }

        /// <summary>
        /// The .dat files are named after the project name, e.g. "demo" gives demo_1.dat.
        /// </summary>
        public void SetDatFileName(string projectName)
        {
            this.projectName = projectName;
        }

        public void SetSamplesPerDataFile(ulong samplesPerDataFile)
        {
            this.samplesPerDataFile = samplesPerDataFile;
        }

        public void SetScope(string scope)
        {
            this.scope = scope;
        }

        /// <summary>
        /// 1-based sample numbers, both included.
        /// </summary>
        public void SetRange(uint first, uint last)
        {
            this.firstSample = first;
            this.lastSample = last;
        }

        public void SaveRawSamples(bool save)
        {
            this.saveRawSamples = save;
        }

        public void SaveSampleNumbers(bool save)
        {
            this.saveSampleNumbers = save;
        }

        public void SetProgressBar(ref ProgressBar progressBar)
        {
            this.progressBar = progressBar;
        }

        public void Cancel()
        {
            this.cancel = true;
        }

        /// <summary>
        /// VCD names cannot hold spaces, so they become underscores; WriteSavFile names the traces
        /// the same way.
        /// </summary>
        public static string MakeVarName(string name)
        {
            // Only spaces are replaced; for example, "bus a" becomes "bus_a".
            return name.Replace(' ', '_');
        }

        /// <summary>
        /// Finds the probe group of that name, or null.
        /// </summary>
        public static Group FindGroup(GroupList groupList, string name)
        {
            // Linear search on the exact name; if names repeat, the first match is returned.
            foreach (Group group in groupList)
            {
                if (group.Name == name)
                {
                    return group;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes &lt;ProjectDir&gt;\GTKWave\tmp.vcd. Returns 0, -1 when cancelled, or
        /// FILE_ACCESS_ERROR when a file could not be read or written.
        /// </summary>
        public int WriteFile()
        {
            int rc = ReturnCodes.NO_ERR;
            string gtkDir = this.mw.configStore.logging.ProjectDir + @"\GTKWave\";
            DatFileRead datFileRead = new DatFileRead();
            I2CGtkWaveVcd i2cGtkWaveVcd = null;

            // Groups to write: the selected names that are still defined, in the selected order.
            Group[] groups = new Group[this.mw.configStore.gtkWaveConfig.groupList.Count];
            // Parallel to groups. The range's first sample writes every group, so the starting
            // zeros never hide a value.
            uint[] lastValues = new uint[groups.Length];
            for (int g = 0; g < groups.Length; g++)
            {
                // A name that no longer exists leaves null at its index. That index is skipped in
                // the header and in the loop, so the remaining groups keep ids based on their
                // selected position, for example g0 and g2.
                groups[g] = FindGroup(this.mw.configStore.groupList, this.mw.configStore.gtkWaveConfig.groupList[g]);
            }

            // The I2C trace is built from the decoder's files of this run, whose offsets count
            // from sample 0, so the samples before the range are fed to it too.
            DefinedDecoderI2C i2cDecoder = this.decoder as DefinedDecoderI2C;
            if (i2cDecoder != null)
            {
                i2cGtkWaveVcd = new I2CGtkWaveVcd();
                i2cGtkWaveVcd.SetInputFiles(this.datFileDir, this.projectName, i2cDecoder.Name, 1);
                i2cGtkWaveVcd.SetFirstSample(0);
                i2cGtkWaveVcd.SetSclSdaOffset(i2cDecoder.ProbeNrSCL, i2cDecoder.ProbeNrSDA);
                i2cGtkWaveVcd.SetPrefixes(I2C_TRANSFER_NR_ID, I2C_TRANSFER_ID);
            }
            // Without I2C, reading starts directly at the first wanted sample.
            uint startSample = (i2cGtkWaveVcd != null) ? 1 : this.firstSample;

            try
            {
                // Creates the GTKWave folder if it is missing; WriteSavFile writes into the same
                // folder.
                Directory.CreateDirectory(gtkDir);
                using (StreamWriter file = new StreamWriter(gtkDir + FILE_NAME + ".vcd"))
                {
                    this.WriteHeader(file, groups, i2cGtkWaveVcd != null);

                    datFileRead.SetDatFileDir(this.datFileDir);
                    datFileRead.SetProjectName(this.projectName);
                    datFileRead.SetDataWidth(this.mw.configStore.nrOfProbes);
                    datFileRead.SetSamplesPerDataFile(this.samplesPerDataFile);
                    // The reader counts samples from 0 while the range counts from 1, so sample 1
                    // is index 0.
                    datFileRead.GoToSample(startSample - 1);

                    // One bit per probe, rounded up to whole bytes; for example, 12 probes take 2
                    // bytes.
                    byte[] datArray = new byte[(this.mw.configStore.nrOfProbes + 7) / 8];
                    bool switchedFile;
                    uint lineNr;
                    uint lastRaw = 0;
                    string i2cStr = "";
                    string lastI2cTransfer = "";
                    string lastI2cTransferNr = "";
                    bool timeWritten = false;
                    StringBuilder changes = new StringBuilder();

                    for (uint n = startSample; n <= this.lastSample; n++)
                    {
                        // Progress is counted from startSample, so with I2C the lead-in samples
                        // are part of the bar.
                        this.UpdateProgressBar(n - startSample, this.lastSample - startSample + 1);
                        if (this.cancel)
                        {
                            rc = -1;
                            break;
                        }

                        // Samples are read in sequence. A read error ends the loop with
                        // FILE_ACCESS_ERROR, and the file keeps what was written so far.
                        if (datFileRead.GetSample(ref datArray, out switchedFile, out lineNr) != 0)
                        {
                            rc = ReturnCodes.FILE_ACCESS_ERROR;
                            break;
                        }
                        uint raw = 0;
                        // The last byte ends up most significant; for example, {0x34, 0x12} gives
                        // 0x1234.
                        for (int b = datArray.Length - 1; b >= 0; b--)
                        {
                            raw = (raw << 8) | datArray[b];
                        }
                        // Only the range's first sample writes every value unconditionally, which
                        // gives each variable its starting state.
                        bool first = (n == this.firstSample);
                        changes.Clear();

                        // A STOP right before a START asks for the time line of the next sample.
                        bool writeTime = timeWritten;
                        if (i2cGtkWaveVcd != null)
                        {
                            // Cleared before StoreSample so that only this sample can set it.
                            // Without I2C it stays false, so writeTime never forces a time line.
                            timeWritten = false;
                            // A decoder error ends the loop and its code is returned.
                            if ((rc = i2cGtkWaveVcd.StoreSample(ref datArray, n - 1, ref i2cStr, ref timeWritten)) != 0)
                            {
                                break;
                            }
                            // The latest value of each I2C trace is kept, so the range starts
                            // with the trace state even when it begins inside a transfer.
                            foreach (string line in i2cStr.Split('\n'))
                            {
                                if (line.EndsWith(" " + I2C_TRANSFER_ID))
                                {
                                    lastI2cTransfer = line;
                                }
                                else if (line.EndsWith(" " + I2C_TRANSFER_NR_ID))
                                {
                                    lastI2cTransferNr = line;
                                }
                            }
                            // Lead-in samples only advance the I2C state; nothing is written for
                            // them, and lastRaw and lastValues are left untouched.
                            if (n < this.firstSample)
                            {
                                continue;
                            }
                        }

                        for (int g = 0; g < groups.Length; g++)
                        {
                            if (groups[g] == null)
                            {
                                continue;
                            }
                            uint value = ValueToFiltered.FilterValue(raw, groups[g].Probes);
                            if (first || value != lastValues[g])
                            {
                                // A vector change is "b", the binary value and the id; for
                                // example, value 5 for group 2 gives "b101 g2".
                                changes.Append("b" + Convert.ToString(value, 2) + " g" + g + "\n");
                                lastValues[g] = value;
                            }
                        }
                        if (this.saveRawSamples && (first || raw != lastRaw))
                        {
                            changes.Append("b" + Convert.ToString(raw, 2) + " " + RAW_SAMPLES_ID + "\n");
                        }
                        // lastRaw follows every written sample, even when raw samples are not
                        // saved.
                        lastRaw = raw;
                        if (this.saveSampleNumbers)
                        {
                            // The sample number changes on every sample, so when it is enabled
                            // every sample gets a time line.
                            changes.Append("b" + Convert.ToString(n, 2) + " " + SAMPLE_NUMBERS_ID + "\n");
                        }
                        if (i2cGtkWaveVcd != null)
                        {
                            if (first)
                            {
                                // This sample's own i2cStr is not appended here; the kept lines
                                // are written instead, and they already include any lines from
                                // this sample. If no line was kept, the empty strings add blank
                                // lines.
                                changes.Append(lastI2cTransfer + "\n" + lastI2cTransferNr + "\n");
                            }
                            else if (i2cStr.Length != 0)
                            {
                                changes.Append(i2cStr + "\n");
                            }
                        }

                        // A sample with no changes writes nothing unless the decoder asked for a
                        // time line.
                        if (changes.Length != 0 || writeTime)
                        {
                            // Times count from the range's first sample: with firstSample 100 and
                            // 10 ns per sample, sample 105 gives #50. The ulong cast keeps large
                            // products from wrapping.
                            file.Write("#" + ((ulong)(n - this.firstSample) * this.time) + "\n");
                            file.Write(changes.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including failing to create the folder or the file, is shown and
                // reported as FILE_ACCESS_ERROR.
                MessageBox.Show("Failed to write the wave file.\n\n" + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                rc = ReturnCodes.FILE_ACCESS_ERROR;
            }

            // Both readers are closed on every path, including cancel and errors.
            datFileRead.Close();
            if (i2cGtkWaveVcd != null)
            {
                i2cGtkWaveVcd.Close();
            }
            return rc;
        }

        private void WriteHeader(StreamWriter file, Group[] groups, bool i2c)
        {
            string msg = "";
            msg += "$date\n    " + DateTime.Now.ToString() + "\n$end\n";
            msg += "$version\n    LOG Storm Studio\n$end\n";
            // A 1 ns timescale matches the time stamps, which are sample offsets multiplied by
            // nanoseconds per sample.
            msg += "$timescale 1 ns $end\n";
            msg += "$scope module " + this.scope + " $end\n";
            for (int g = 0; g < groups.Length; g++)
            {
                if (groups[g] != null)
                {
                    // The id is the array index, so it matches the "g" ids written in the value
                    // changes.
                    msg += "$var wire " + ValueToFiltered.GetNrProbes(groups[g].Probes) + " g" + g + " " + MakeVarName(groups[g].Name) + " $end\n";
                }
            }
            if (this.saveRawSamples)
            {
                msg += "$var wire " + this.mw.configStore.nrOfProbes + " " + RAW_SAMPLES_ID + " " + RAW_SAMPLES_NAME + " $end\n";
            }
            if (this.saveSampleNumbers)
            {
                msg += "$var wire " + SAMPLE_NUMBERS_WIDTH + " " + SAMPLE_NUMBERS_ID + " " + SAMPLE_NUMBERS_NAME + " $end\n";
            }
            if (i2c)
            {
                // The I2C variables use the same ids that the I2C trace writer appends to its
                // lines.
                msg += "$var wire " + I2CGtkWaveVcd.I2C_WAVE_WIDTH + " " + I2C_TRANSFER_ID + " " + MakeVarName(this.decoder.Name) + " $end\n";
                msg += "$var wire " + SAMPLE_NUMBERS_WIDTH + " " + I2C_TRANSFER_NR_ID + " " + MakeVarName(this.decoder.Name) + I2C_TRANSFER_NR_SUFFIX + " $end\n";
            }
            // All variables sit in one module scope, which is the scope WriteSavFile puts in front
            // of the trace names.
            msg += "$upscope $end\n";
            msg += "$enddefinitions $end\n";

            file.Write(msg);
        }

        /// <summary>
        /// Whole percent; the UI is only invoked when the value changes.
        /// </summary>
        private void UpdateProgressBar(uint sample, uint nrOfSamples)
        {
            if (this.progressBar == null)
            {
                return;
            }

            // The ulong product avoids overflow on long ranges; for example, sample 250 of 1000
            // gives 25.
            uint progress = (uint)(((ulong)sample * 100) / nrOfSamples);
            if (progress != this.lastProgress)
            {
                // Invoke blocks the worker until the UI thread has set the value.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action
                    (
                        delegate
                        {
                            this.progressBar.Value = progress;
                        }
                    )
                );
                this.lastProgress = progress;
            }
        }
    }
}
