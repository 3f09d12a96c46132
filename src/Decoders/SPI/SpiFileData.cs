using LogStormStudio.Decoders.I2C;

namespace LogStormStudio.Decoders.SPI
{
    /// <summary>
    /// The SPI data file: written as the I2C one, with the transfer number first.
    /// </summary>
    internal class SpiFileData : I2CFileData
    {
    }
}
