/*
 * Return codes shared across the program, with NO_ERR as success and every error as a distinct
 * negative int. Errors are grouped by their upper 16 bits: file reading, pipe messaging,
 * application startup, decoder output, and the I2C and SPI decoder files. The low bits number the
 * errors within each group.
 */
namespace LogStormStudio
{
    public class ReturnCodes
    {
        /// <summary>
        /// Zero means success. Callers such as the section readers compare results against this
        /// value with ==.
        /// </summary>
        public const int NO_ERR = 0;
        /// <summary>
        /// Values from 0x80000000 upward exceed int.MaxValue, so unchecked is needed to let the
        /// cast wrap. Each error therefore becomes a negative int, for example 0x80000002 becomes
        /// -2147483646.
        /// </summary>
        public const int FILE_ACCESS_ERROR = unchecked((int)(0x80000002));
        public const int FILE_SAMPLE_ACCESS_ERROR = unchecked((int)(0x80010001));
        public const int FILE_SAMPLE_LENGTH_STRING_FORMAT_ERROR = unchecked((int)(0x80010002));
        public const int FILE_RUN_ACCESS_ERROR = unchecked((int)(0x80020001));
        public const int FILE_RUN_LENGTH_STRING_FORMAT_ERROR = unchecked((int)(0x80020002));
        public const int FILE_RUN_LINE_NR_STRING_FORMAT_ERROR = unchecked((int)(0x80020003));
        public const int FILE_RUN_RUN_NR_STRING_FORMAT_ERROR = unchecked((int)(0x80020004));
        public const int FILE_OVERFLOW_ACCESS_ERROR = unchecked((int)(0x80021001));
        public const int FILE_OVERFLOW_LENGTH_STRING_FORMAT_ERROR = unchecked((int)(0x80021002));
        public const int FILE_OVERFLOW_LINE_NR_STRING_FORMAT_ERROR = unchecked((int)(0x80021003));
        public const int FILE_OVERFLOW_OVERFLOW_NR_STRING_FORMAT_ERROR = unchecked((int)(0x80021004));

        /// <summary>
        /// Pipe errors, all in the 0x8003xxxx group, numbered 1 to 7 in the low word.
        /// </summary>
        public const int PIPE_ALREADY_OPEN = unchecked((int)(0x80030001));
        public const int PIPE_CONNECTION_TIMEOUT = unchecked((int)(0x80030002));
        public const int PIPE_BROKEN_OR_DISCONNECTED = unchecked((int)(0x80030003));
        public const int PIPE_TX_ERR = unchecked((int)(0x80030004));
        public const int PIPE_RX_ERR = unchecked((int)(0x80030005));
        public const int PIPE_RX_INVALID_MSGID = unchecked((int)(0x80030006));
        public const int PIPE_RX_EMPTY_MSG = unchecked((int)(0x80030007));

        /// <summary>
        /// Application startup errors, in the 0x8004xxxx group.
        /// </summary>
        public const int APP_STARTUP_FILE_NOT_FOUND = unchecked((int)(0x80040001));
        public const int APP_STARTUP_UNKNOWN_ERR = unchecked((int)(0x80040002));
        public const int APP_STARTUP_FAILED = unchecked((int)(0x80040003));

        /// <summary>
        /// Errors for opening and writing decoder output files, in the 0x8005xxxx group with a zero
        /// in the third hex digit from the top of the low word.
        /// </summary>
        public const int DECODER_OUTPUT_FILE_FAILED_TO_OPEN = unchecked((int)(0x80050001));
        public const int DECODER_OUTPUT_FILE_FAILED_TO_WRITE = unchecked((int)(0x80050002));

        /// <summary>
        /// I2C decoder file errors, from 0x80051001 to 0x8005100E, split into string format errors
        /// and open, offset, read and delete errors for transfer and data files.
        /// </summary>
        public const int FILE_I2C_ACCESS_ERROR = unchecked((int)(0x80051001));
        public const int FILE_I2C_START_CONDITION_OFFSET_STRING_FORMAT_ERROR = unchecked((int)(0x80051002));
        public const int FILE_I2C_TRANSFER_INFO_STRING_FORMAT_ERROR = unchecked((int)(0x80051003));
        public const int FILE_I2C_DATA_OFFSET_STRING_FORMAT_ERROR = unchecked((int)(0x80051004));
        public const int FILE_I2C_DATA_LENGTH_STRING_FORMAT_ERROR = unchecked((int)(0x80051005));
        public const int FILE_I2C_TRANSFER_OPEN_ERROR = unchecked((int)(0x80051006));
        public const int FILE_I2C_TRANSFER_OFFSET_ERROR = unchecked((int)(0x80051007));
        public const int FILE_I2C_TRANSFER_READ_ERROR = unchecked((int)(0x80051008));
        public const int FILE_I2C_TRANSFER_DELETE_ERROR = unchecked((int)(0x80051009));
        public const int FILE_I2C_DATA_OPEN_ERROR = unchecked((int)(0x8005100A));
        public const int FILE_I2C_DATA_OFFSET_ERROR = unchecked((int)(0x8005100B));
        public const int FILE_I2C_DATA_READ_ERROR = unchecked((int)(0x8005100C));
        public const int FILE_I2C_DATA_DELETE_ERROR = unchecked((int)(0x8005100D));
        public const int FILE_I2C_CSV_OPEN_ERROR = unchecked((int)(0x8005100E));

        /// <summary>
        /// SPI decoder file errors, from 0x80052001 to 0x80052010. These follow the same pattern as
        /// the I2C block, with extra format codes for the SOT, EOT and slave select fields.
        /// </summary>
        public const int FILE_SPI_ACCESS_ERROR = unchecked((int)(0x80052001));
        public const int FILE_SPI_START_CONDITION_OFFSET_STRING_FORMAT_ERROR = unchecked((int)(0x80052002));
        public const int FILE_SPI_SOT_OFFSET_STRING_FORMAT_ERROR = unchecked((int)(0x80052003));
        public const int FILE_SPI_DATA_OFFSET_STRING_FORMAT_ERROR = unchecked((int)(0x80052004));
        public const int FILE_SPI_DATA_LENGTH_STRING_FORMAT_ERROR = unchecked((int)(0x80052005));
        public const int FILE_SPI_EOT_OFFSET_STRING_FORMAT_ERROR = unchecked((int)(0x80052006));
        public const int FILE_SPI_SLAVE_SELECT_STRING_FORMAT_ERROR = unchecked((int)(0x80052007));
        public const int FILE_SPI_TRANSFER_OPEN_ERROR = unchecked((int)(0x80052008));
        public const int FILE_SPI_TRANSFER_OFFSET_ERROR = unchecked((int)(0x80052009));
        public const int FILE_SPI_TRANSFER_READ_ERROR = unchecked((int)(0x8005200A));
        public const int FILE_SPI_TRANSFER_DELETE_ERROR = unchecked((int)(0x8005200B));
        public const int FILE_SPI_DATA_OPEN_ERROR = unchecked((int)(0x8005200C));
        public const int FILE_SPI_DATA_OFFSET_ERROR = unchecked((int)(0x8005200D));
        public const int FILE_SPI_DATA_READ_ERROR = unchecked((int)(0x8005200E));
        public const int FILE_SPI_DATA_DELETE_ERROR = unchecked((int)(0x8005200F));
        public const int FILE_SPI_CSV_OPEN_ERROR = unchecked((int)(0x80052010));

        /// <summary>
        /// These two codes share the 0x800511xx block and differ only in the low digit, which keeps
        /// them clear of the 0x80051001 to 0x8005100E I2C file codes.
        /// </summary>
        public const int I2C_MISSING_HISTORY = unchecked((int)(0x80051101));
        public const int SPI_MISSING_HISTORY = unchecked((int)(0x80051102));

    }
}
