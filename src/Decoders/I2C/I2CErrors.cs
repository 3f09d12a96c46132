/*
 * Error, warning and note codes for I2C decoding; StoreSample in I2CGtkWaveVcd compares ErrCode
 * against 0x01 and 0x02.
 */
using System;

namespace LogStormStudio.Decoders.I2C
{
    class I2CErrors
    {
        public const Byte I2C_ERR_UNEXPECTED_START_CONDITION = 0x01;
        public const Byte I2C_ERR_UNEXPECTED_STOP_CONDITION = 0x02;
        public const Byte I2C_ERR_UNEXPECTED_CLOCK_TRANSITION = 0x03;
        public const Byte I2C_WARN_START_DURING_NACK = 0x80;
        public const Byte I2C_NOTE_INITIAL_JUNK = 0xFF;       
    }
}
