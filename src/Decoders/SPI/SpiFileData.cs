namespace LogStormStudio.Decoders.SPI
{
    internal class SpiFileData : DecodedFileWrite
    {
        /// <summary>
        /// Opens the output file and then writes the transfer number as its first content. If the
        /// open fails, nothing is written and that error code is returned.
        /// </summary>
        public int Open(uint index, string decoderName, string tail, uint transferNr)
        {
            int rtnDecoderOut = Open(index, decoderName, tail);

            if (rtnDecoderOut == ReturnCodes.NO_ERR)
            {
                rtnDecoderOut = Write(transferNr);
            }

            return rtnDecoderOut;
        }

        /// <summary>
        /// Does the same for the next numbered output file.
        /// </summary>
        public int NextFile(uint transferNr)
        {
            int rtnDecoderOut = NextFile();

            if (rtnDecoderOut == ReturnCodes.NO_ERR)
            {
                rtnDecoderOut = Write(transferNr);
            }

            return rtnDecoderOut;
        }
    }
}
