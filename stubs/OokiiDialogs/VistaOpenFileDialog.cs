// Plain stand-in for the Ookii.Dialogs open file dialog: hands the work to
// Microsoft.Win32.OpenFileDialog.
using System;
using Microsoft.Win32;

namespace LogStormStudio.Wnd.OokiiDialogs
{
    public sealed class VistaOpenFileDialog : VistaFileDialog
    {
        public VistaOpenFileDialog()
        {
            DownlevelDialog = new OpenFileDialog();
        }

        /// <summary>
        /// Never called: the stand-in has no native dialog.
        /// </summary>
        internal override IFileDialog CreateFileDialog()
        {
            throw new NotSupportedException();
        }
    }
}
