/*
 * Base reader for one bracketed section of a project file. Read pulls lines through ReadSupport
 * until the next section header or the end of the stream, and passes each line that is not empty,
 * a comment or a header to the virtual DecodeFields. Reading stops at the first non-zero return
 * code.
 */
using LogStormStudio.Ctrl.Configuration;
using System.IO;
using System.Windows;

namespace LogStormStudio.Ctrl.PrjFile
{
    class ReadSection
    {
        private MainWnd     mainWnd;
        public  ConfigStore configStore;

        public int Read(StreamReader file, ref bool LoadResFile)
        {
            int rtn = ReturnCodes.NO_ERR;

            mainWnd = (MainWnd)Application.Current.MainWindow;
            configStore = mainWnd.configStore;

            bool isNextSection = false;
            while (!file.EndOfStream && !isNextSection && rtn == ReturnCodes.NO_ERR)
            {
                ReadSupport.ReadLine(file, true);

                if (!ReadSupport.IsEmpty(ReadSupport.line) && !ReadSupport.IsComment(ReadSupport.line) && !ReadSupport.IsSection(ReadSupport.line))
                {
                    if (rtn == ReturnCodes.NO_ERR)
                    {
                        rtn = DecodeFields();
                    }
                }

                // When the loop ends on a header, that header stays in ReadSupport.line, so the
                // caller can dispatch it without reading another line.
                isNextSection = ReadSupport.IsSection(ReadSupport.line);
            }

            return rtn;
        }

        /// <summary>
        /// The base version accepts every line and returns NO_ERR, so a plain ReadSection skips its
        /// section without error.
        /// </summary>
        public virtual int DecodeFields()
        {
            return ReturnCodes.NO_ERR;
        }
    }
}
