/*
 * Declares an empty subclass of DecodedFileWrite with a parameterless constructor.
 */
namespace LogStormStudio.Decoders.I2C {
    class I2CFileTransfer : DecodedFileWrite {

        public I2CFileTransfer() {
        }
    }

}
