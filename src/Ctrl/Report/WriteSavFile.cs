/*
 * Builds the GTKWave save file that opens the VCD file with its traces already shown. The setters
 * record what the VCD file holds. WriteFile then emits, for each selected group, a flag line and
 * the full trace name, followed by the raw samples, sample numbers and I2C traces when enabled,
 * and writes the whole text in one step. The GTKWave folder is created by WriteVcdFile.WriteFile,
 * not here, so a missing folder ends in FILE_ACCESS_ERROR.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using LogStormStudio.Ctrl.Configuration;
using LogStormStudio.Decoders.I2C;
using LogStormStudio.Decoders.Wnd;
using LogStormStudio.Decoders.Wnd.I2C;
using LogStormStudio.Uc.Result;

namespace LogStormStudio.Ctrl.Report
{
    /// <summary>
    /// Writes the GTKWave save file that lists the traces of the VCD file written by WriteVcdFile,
    /// in the same order, each with its display format.
    /// </summary>
    public class WriteSavFile
    {
        /// <summary>
        /// GTKWave trace flags: right-justified binary, hexadecimal, decimal and ASCII.
        /// </summary>
        private const string FLAGS_BINARY = "@28";
        private const string FLAGS_HEXADECIMAL = "@22";
        private const string FLAGS_DECIMAL = "@24";
        private const string FLAGS_ASCII = "@820";

        private MainWnd mw;
        /// <summary>
        /// Module scope put in front of every trace name; it has to be the same scope that
        /// WriteVcdFile writes into the VCD header.
        /// </summary>
        private string scope = "";
        private bool saveRawSamples = false;
        private bool saveSampleNumbers = false;
        /// <summary>
        /// Selected group names; a name no longer in the configuration's group list is skipped.
        /// </summary>
        private List<string> groups = new List<string>();
        private DefinedDecoder decoder = null;

        public WriteSavFile(MainWnd mw)
        {
            this.mw = mw;
        }

        public void SetScope(string scope)
        {
            this.scope = scope;
        }

        public void SaveRawSamples(bool save)
        {
            this.saveRawSamples = save;
        }

        public void SaveSampleNumbers(bool save)
        {
            this.saveSampleNumbers = save;
        }

        public void SetGroups(List<string> groups)
        {
            this.groups = groups;
        }

        public void SetDecoder(DefinedDecoder decoder)
        {
            this.decoder = decoder;
        }

        /// <summary>
        /// Writes &lt;ProjectDir&gt;\GTKWave\tmp.sav. Returns 0 or FILE_ACCESS_ERROR.
        /// </summary>
        public int WriteFile()
        {
            string gtkDir = this.mw.configStore.logging.ProjectDir + @"\GTKWave\";
            string msg = "";

            msg += "[timestart] 0\n";
            // Each trace is preceded by its flag line, which sets how that trace is displayed.
            foreach (string name in this.groups)
            {
                Group group = WriteVcdFile.FindGroup(this.mw.configStore.groupList, name);
                if (group == null)
                {
                    continue;
                }
                switch (group.Format)
                {
                    case Group.FORMAT_BINARY:
                        msg += FLAGS_BINARY + "\n";
                        break;
                    case Group.FORMAT_HEXADECIMAL:
                        msg += FLAGS_HEXADECIMAL + "\n";
                        break;
                    // Any format other than binary or hexadecimal is shown as decimal.
                    default:
                        msg += FLAGS_DECIMAL + "\n";
                        break;
                }
                // The width is the group's probe count, so the name carries the same range as the
                // VCD variable; for example, a 4-probe group "bus a" becomes scope.bus_a[3:0].
                msg += this.MakeTraceName(WriteVcdFile.MakeVarName(name), ValueToFiltered.GetNrProbes(group.Probes));
            }
            if (this.saveRawSamples)
            {
                msg += FLAGS_HEXADECIMAL + "\n";
                // The raw trace is as wide as all probes together.
                msg += this.MakeTraceName(WriteVcdFile.RAW_SAMPLES_NAME, this.mw.configStore.nrOfProbes);
            }
            if (this.saveSampleNumbers)
            {
                msg += FLAGS_DECIMAL + "\n";
                msg += this.MakeTraceName(WriteVcdFile.SAMPLE_NUMBERS_NAME, WriteVcdFile.SAMPLE_NUMBERS_WIDTH);
            }
            // Only I2C decoders have traces in the VCD file.
            if (this.decoder is DefinedDecoderI2C)
            {
                msg += FLAGS_ASCII + "\n";
                msg += this.MakeTraceName(WriteVcdFile.MakeVarName(this.decoder.Name), I2CGtkWaveVcd.I2C_WAVE_WIDTH);
                msg += FLAGS_DECIMAL + "\n";
                msg += this.MakeTraceName(WriteVcdFile.MakeVarName(this.decoder.Name) + WriteVcdFile.I2C_TRANSFER_NR_SUFFIX, WriteVcdFile.SAMPLE_NUMBERS_WIDTH);
            }

            // The text is built completely before the file is opened; on any failure the user is
            // told and FILE_ACCESS_ERROR is returned.
            try
            {
                using (StreamWriter file = new StreamWriter(gtkDir + WriteVcdFile.FILE_NAME + ".sav"))
                {
                    file.Write(msg);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Failed to write the wave save file.\n\n" + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return ReturnCodes.FILE_ACCESS_ERROR;
            }
            return ReturnCodes.NO_ERR;
        }

        /// <summary>
        /// GTKWave names a vector without a declared range name[width-1:0], e.g. data[7:0].
        /// </summary>
        private string MakeTraceName(string name, uint width)
        {
            string str = this.scope + "." + name;
            // With width 1 no range is added: scope "top" and name "clk" give "top.clk".
            if (width > 1)
            {
                str += "[" + (width - 1) + ":0]";
            }
            return str + "\n";
        }
    }
}
