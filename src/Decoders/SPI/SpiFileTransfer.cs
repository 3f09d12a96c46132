/*
 * Defines an SPI file-transfer type that inherits all behaviour from DecodedFileWrite unchanged.
 */
namespace LogStormStudio.Decoders.SPI
{
    class SpiFileTransfer : DecodedFileWrite
    {

        public SpiFileTransfer()
        {
        }
    }
}
