/*
 * Reads logged samples back from a series of numbered .dat files, each holding fixed-length ASCII
 * lines of hex digits, and turns one line at a time into bytes, least significant first. The
 * caller first sets the directory, project name, data width and samples per file, since these fix
 * the file names, the line length and the buffer size. GoToSample then opens the file holding a
 * sample and seeks to its line. After that, each GetSample call returns the next line and rolls
 * over to the following file when the current one ends.
 */
using System;
using System.IO;
using System.Windows;
using LogStormStudio.Uc;

namespace LogStormStudio.Decoders
{
    class DatFileRead
    {
        string datFileDir = "";
        string projectName = "";

        const uint flag_run = 0x01;
        const uint flag_start = 0x02;
        const uint flag_stop = 0x04;
        const uint flag_oflw = 0x08;
        
        /// <summary>
        /// Number of the open file; numbering starts at 1, since GoToSample adds 1 to the quotient.
        /// </summary>
        uint datFileNr;

        string datFileNameIndexed = "";
        uint datLength;
        uint dataRdLength;
        ulong samplesPerDatFile;

        // file
        uint datFileLineNr;
        FileStream datStream;
        StreamReader datFile;
        byte[] datArrayAscii = null;

        // --------------------------------------------------------------------------

        public void Close()
        {
            CloseFile();
        }

        // --------------------------------------------------------------------------

        public void SetDatFileDir(string datFileDir)
        {
            this.datFileDir = datFileDir;
        }

        public void SetProjectName(string projectName)
        {
            this.projectName = projectName;
        }

        public void SetDataWidth(uint width)
        {
            // Hex digits needed for width bits, rounded up: width 10 gives (10+3)/4 = 3 digits, so
            // each record is 3+1+4+2 = 10 bytes.
            datLength = (width + 3) / 4;

            // add 1 for space
            // add 4 for address
            // add 2 for \r \n
            dataRdLength = datLength + 1 + 4 + 2;

            // The buffer only grows, so going back to a narrower width keeps the larger array;
            // reads still use dataRdLength.
            if (datArrayAscii == null || datArrayAscii.Length < dataRdLength)
                datArrayAscii = new byte[dataRdLength];
        }

        public void SetSamplesPerDataFile(ulong samplesPerDatFile)
        {
            this.samplesPerDatFile = samplesPerDatFile;
        }

        // --------------------------------------------------------------------------

        public uint GoToSample(ulong sampleNr)
        {
            datFileNr = (uint)(sampleNr / samplesPerDatFile) + 1;
            // 0 tells the caller that the data file could not be opened.
            if (OpenFile(datFileNr) != 0)
                return 0;
            GoToLine((uint)(sampleNr % samplesPerDatFile));
            return datFileNr;
        }

        public int GetSample(ref byte[] datArray, out bool switchedFile, out uint lineNr)
        {
            int nrRead = 0;
            switchedFile = false;

            do
            {
                // A short read means the end of the current file, so reading continues from the
                // next numbered file. If that file is missing, -1 is returned.
                nrRead = datStream.Read(datArrayAscii, 0, (int)dataRdLength);

                // A partial record at the end of a file is dropped, not joined with the next
                // file's data, and the loop repeats if the new file is also too short.
                if (nrRead != dataRdLength)
                {
                    if (OpenFile(++datFileNr) != 0)
                    {
                        lineNr = 0;
                        return -1;
                    }
                    switchedFile = true;
                    datFileLineNr = 0;
                }
            } while (nrRead != dataRdLength);

            // lineNr reports the line just read, counted within the current file, so it is 0 right
            // after a file switch.
            lineNr = datFileLineNr++;

            uint idx;

            try
            {
                // Hex digits are taken from the last one backwards, two per output byte, so
                // datArray[0] holds the least significant byte. With datLength 3 and digits abc,
                // k=0 puts c in the low nibble of datArray[0], k=1 puts b in its high nibble and
                // k=2 puts a in datArray[1], giving 0xbc, 0x0a.
                for (int k = 0; k < datLength; k++)
                {
                    if (k % 2 == 0)
                    {
                        idx = (uint)((datLength - 1) - (k/2) * 2);

                         // Assignment, not OR, clears each byte before its low nibble is set; an
                         // odd digit count leaves the top byte with only a low nibble.
                         datArray[k/2] = NibbleToHexVal(datArrayAscii[idx]);
                    }
                    else
                    {
                        idx = (uint)((datLength - 2) - (k / 2) * 2);

                        datArray[k/2] |= (byte)(NibbleToHexVal(datArrayAscii[idx]) << 4);
                    }
                }
            }
            catch (Exception)
            {
                // If datArray is too small or decoding throws, the whole array is zeroed and the
                // call still returns 0 as for a normal sample.
                for (int z = 0; z < datArray.Length; z++)
                    datArray[z] = 0;
            }
            return 0;
        }

        // --------------------------------------------------------------------------

        private int GoToLine(uint lineNr)
        {
            datFileLineNr = lineNr;
            // Records have a fixed length, so line n starts at byte n * dataRdLength; the product
            // is taken as long so large files do not overflow a uint.
            datStream.Seek((long)datFileLineNr * dataRdLength, SeekOrigin.Begin);
            return 0;
        }

        private int OpenFile(uint index)
        {
            // Names take the form dir\project_N.dat, for example project_3.dat for file 3.
            datFileNameIndexed = datFileDir + "\\" + projectName + "_" + index.ToString() + ".dat";

            try
            {
                // The previous file is closed before the new one opens, so at most one file is
                // open at a time.
                CloseFile();

                // FileShare.ReadWrite allows opening a file that another handle still has open for
                // writing; 0x10000 sets a 64 KiB buffer.
                datStream = new FileStream(datFileNameIndexed, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 0x10000);
                datFile = new StreamReader(datStream);
                datFileLineNr = 0;
            }
            catch (Exception)
            {
                // The user sees the failure here; callers only get -1.
                MessageBox.Show("Failed to read dat file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                return -1;
            }
            return 0;
        }

        private void CloseFile()
        {
            if (datFile != null)
            {
                datFile.Close();
            }
            if (datStream != null)
            {
                datStream.Close();
            }
        }

        /// <summary>
        /// Converts one ASCII hex digit: 'a'-'f' and 'A'-'F' map to 10-15, and anything below 'A'
        /// is treated as '0'-'9'.
        /// </summary>
        private byte NibbleToHexVal(byte nibble)
        {
            if (nibble >= 97)
                return (byte)(nibble - 97 + 10);

            if (nibble >= 65)
                return (byte)(nibble - 65 + 10);

            return (byte)(nibble - 0x30);

        }
    }
}
