/*
 * Fixed header sizes and field widths for the result, trigger, run and overflow output files, kept
 * as compile-time constants so other code can size and offset its reads from them.
 */
using System.Windows;
using LogStormStudio.Ctrl.Configuration;

namespace LogStormStudio.Ctrl.OutputFiles
{
    class FileDefines
    {
        //Results file
        public const uint FILE_RESULT_FILE_HEADER_LENGTH = 0;

        public const uint FILE_RESULT_HEADER_TIME_SIZE = 12;
        public const uint FILE_RESULT_HEADER_LENGTH_SIZE = 15;
        public const string FILE_RESULT_HEADER_SEPARATOR = " - ";
        /// <summary>
        /// Must match the length of FILE_RESULT_HEADER_SEPARATOR; " - " is 3 characters.
        /// </summary>
        public const uint FILE_RESULT_HEADER_SEPARATOR_SIZE = 3;

        public const uint FILE_RESULT_DATA_COLUMNS = 4;

        //Trigger file
        public const uint FILE_TRIGGER_HEADER_SIZE = 4;

        public const uint FILE_TRIGGER_OFFSET_SIZE = 6;
        public const uint FILE_TRIGGER_LINE_NR_SIZE = 6;
        /// <summary>
        /// Derived width of one trigger field: 6 + 6 = 12.
        /// </summary>
        public const uint FILE_TRIGGER_FIELD_SIZE = FILE_TRIGGER_OFFSET_SIZE + FILE_TRIGGER_LINE_NR_SIZE;

        //Run file
        public const uint FILE_RUN_HEADER_SIZE = 0;

        public const uint FILE_RUN_LINE_NR_SIZE = 4;
        public const uint FILE_RUN_RUN_NR_SIZE = 6;
        /// <summary>
        /// Derived width of one run field: 4 + 6 = 10.
        /// </summary>
        public const uint FILE_RUN_FIELD_SIZE = FILE_RUN_LINE_NR_SIZE + FILE_RUN_RUN_NR_SIZE;

        //Overflow file
        public const uint FILE_OVERFLOW_HEADER_SIZE = 0;

        public const uint FILE_OVERFLOW_LINE_NR_SIZE = 4;
        public const uint FILE_OVERFLOW_OVERFLOW_NR_SIZE = 6;
        /// <summary>
        /// Derived width of one overflow field: 4 + 6 = 10.
        /// </summary>
        public const uint FILE_OVERFLOW_FIELD_SIZE = FILE_OVERFLOW_LINE_NR_SIZE + FILE_OVERFLOW_OVERFLOW_NR_SIZE;
    }
}
