// Plain stand-in for the parts of the Ookii.Dialogs library that VistaSaveFileDialog and the open
// dialog need. Only the downlevel path exists: every dialog hands its work to the
// Microsoft.Win32 file dialog held in DownlevelDialog.
using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;

namespace LogStormStudio.Wnd.OokiiDialogs
{
    public abstract class VistaFileDialog
    {
        private FileDialog downlevelDialog;
        private NativeMethods.FOS options;

        /// <summary>
        /// Always false: the Common Item Dialog is not part of the stand-in.
        /// </summary>
        public static bool IsVistaFileDialogSupported
        {
            get { return false; }
        }

        public bool CheckFileExists
        {
            get { return DownlevelDialog.CheckFileExists; }
            set { DownlevelDialog.CheckFileExists = value; }
        }

        public string FileName
        {
            get { return DownlevelDialog.FileName; }
            set { DownlevelDialog.FileName = value; }
        }

        public string Filter
        {
            get { return DownlevelDialog.Filter; }
            set { DownlevelDialog.Filter = value; }
        }

        public string DefaultExt
        {
            get { return DownlevelDialog.DefaultExt; }
            set { DownlevelDialog.DefaultExt = value; }
        }

        /// <summary>
        /// The dialog's FileOk is passed on to OnFileOk.
        /// </summary>
        internal FileDialog DownlevelDialog
        {
            get { return downlevelDialog; }
            set
            {
                downlevelDialog = value;
                if (downlevelDialog != null)
                    downlevelDialog.FileOk += new CancelEventHandler(DownlevelDialog_FileOk);
            }
        }

        public bool? ShowDialog()
        {
            return DownlevelDialog.ShowDialog();
        }

        public bool? ShowDialog(Window owner)
        {
            return DownlevelDialog.ShowDialog(owner);
        }

        public virtual void Reset()
        {
            if (DownlevelDialog != null)
                DownlevelDialog.Reset();
            else
                options = 0;
        }

        protected virtual void OnFileOk(CancelEventArgs e)
        {
        }

        internal bool GetOption(NativeMethods.FOS option)
        {
            return (options & option) != 0;
        }

        internal void SetOption(NativeMethods.FOS option, bool value)
        {
            if (value)
                options |= option;
            else
                options &= ~option;
        }

        /// <summary>
        /// True when the user answers Yes or OK.
        /// </summary>
        internal bool PromptUser(string text, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            MessageBoxResult result = MessageBox.Show(text, string.Empty, buttons, icon, defaultResult);
            return result == MessageBoxResult.Yes || result == MessageBoxResult.OK;
        }

        internal abstract IFileDialog CreateFileDialog();

        private void DownlevelDialog_FileOk(object sender, CancelEventArgs e)
        {
            OnFileOk(e);
        }
    }
}
