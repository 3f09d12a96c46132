using System;
using System.IO;

namespace LogStormStudio.Decoders
{
    /// <summary>
    /// Writes one decoded output file, named
    /// &lt;dir&gt;\&lt;project&gt;_&lt;index&gt;_&lt;decoder&gt;_&lt;tail&gt;.bin. Words are written as 4 bytes, little-endian.
    /// </summary>
    class DecodedFileWrite
    {
        private string datFileDir = "";
        private string projectName = "";
        private string decoderName = "";
        private string tail = "";
        private uint index;
        private FileStream file = null;

        public void SetDatFileDir(string datFileDir)
        {
            this.datFileDir = datFileDir;
        }

        public void SetProjectName(string projectName)
        {
            this.projectName = projectName;
        }

        /// <summary>
        /// Creates the file, replacing one of the same name.
        /// </summary>
        public int Open(uint index, string decoderName, string tail)
        {
            this.index = index;
            this.decoderName = decoderName;
            this.tail = tail;

            string fileName = datFileDir + "\\" + projectName + "_" + index + "_" + decoderName + "_" + tail + ".bin";

            try
            {
                file = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read);
            }
            catch (Exception)
            {
                file = null;
                return ReturnCodes.DECODER_OUTPUT_FILE_FAILED_TO_OPEN;
            }

            return ReturnCodes.NO_ERR;
        }

        public int Write(uint value)
        {
            byte[] bytes = new byte[4];

            bytes[0] = (byte)(value);
            bytes[1] = (byte)(value >> 8);
            bytes[2] = (byte)(value >> 16);
            bytes[3] = (byte)(value >> 24);

            return WriteBytes(bytes);
        }

        public int Write(byte value)
        {
            return WriteBytes(new byte[] { value });
        }

        /// <summary>
        /// Closes this file and opens the one with the next index and the same tail.
        /// </summary>
        public int NextFile()
        {
            Close();

            return Open(index + 1, decoderName, tail);
        }

        /// <summary>
        /// Safe to call more than once.
        /// </summary>
        public void Close()
        {
            if (file != null)
            {
                file.Close();
                file = null;
            }
        }

        private int WriteBytes(byte[] bytes)
        {
            try
            {
                file.Write(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
                return ReturnCodes.DECODER_OUTPUT_FILE_FAILED_TO_WRITE;
            }

            return ReturnCodes.NO_ERR;
        }
    }
}
