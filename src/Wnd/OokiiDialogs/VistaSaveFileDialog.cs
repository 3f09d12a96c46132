using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using LogStormStudio.Wnd.OokiiDialogs.Interop;
using Microsoft.Win32;

namespace LogStormStudio.Wnd.OokiiDialogs
{
    /// <summary>
    /// Prompts the user to select a location for saving a file. The <see cref="FileDialog.OpenFile"/>
    /// method can then be used to open the specified file with read/write permission. 
    /// 
    /// On Windows Vista and later, uses the new Common Item Dialog to display a dialog box that conforms
    /// to the current Windows Vista look and feel. On earlier versions of Windows, uses the
    /// <see cref="Microsoft.Win32.SaveFileDialog"/> instead.
    /// </summary>
    /// <remarks>
    /// This class wraps <see cref="Microsoft.Win32.SaveFileDialog"/>, so that the class detects when the
    /// host OS supports the new Common Item Dialog and uses it instead. All of the methods and
    /// properties for managing the dialog box are encapsulated in this class and all subclasses; depending
    /// on the host version of Windows, this class notionally subclasses either
    /// <see cref="Microsoft.Win32.SaveFileDialog"/>.
    /// 
    /// In almost all cases, you can use the subclass simply as a replacement for the
    /// <see cref="Microsoft.Win32.SaveFileDialog"/> implementation by just changing the name of the
    /// class. However, in some cases, (for example, when subclassing <see cref="VistaFileDialog"/>),
    /// additional changes or conditional code may be necessary to check whether the native dialogs are
    /// available.
    /// </remarks>
    [Description("Prompts the user to open a file.")]
    [Designer("System.Windows.Forms.Design.SaveFileDialogDesigner, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    public sealed class VistaSaveFileDialog : VistaFileDialog
    {
        /// <summary>
        /// Creates a new instance of the <see cref="VistaSaveFileDialog"/> class.
        /// </summary>
        public VistaSaveFileDialog()
        {
            // When the Common Item Dialog is unsupported, every member delegates to the WPF
            // SaveFileDialog. A non-null DownlevelDialog is the test used throughout.
            if (!IsVistaFileDialogSupported)
                DownlevelDialog = new SaveFileDialog();

        }

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether the dialog box prompts the user for permission to create a file if the user
        /// specifies a file that does not exist. Defaults to false.
        /// </summary>
        [Category("Behavior")]
        [Description("A value indicating whether the dialog box prompts the user for permission to create a file if the user specifies a file that does not exist.")]
        [DefaultValue(false)]
        public bool CreatePrompt
        {
            get
            {
                if (DownlevelDialog != null)
                    return ((SaveFileDialog)DownlevelDialog).CreatePrompt;

                // On the native path, the value lives only as a flag in the dialog's option set.
                return GetOption(NativeMethods.FOS.FOS_CREATEPROMPT);
            }
            set
            {
                if (DownlevelDialog != null)
                    ((SaveFileDialog)DownlevelDialog).CreatePrompt = value;
                else
                    SetOption(NativeMethods.FOS.FOS_CREATEPROMPT, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Save As dialog box displays a warning if the user specifies a file name that already exists.
        /// Defaults to true.
        /// </summary>
        [Category("Behavior")]
        [Description("A value indicating whether the Save As dialog box displays a warning if the user specifies a file name that already exists.")]
        [DefaultValue(true)]
        public bool OverwritePrompt
        {
            get
            {
                if (DownlevelDialog != null)
                    return ((SaveFileDialog)DownlevelDialog).OverwritePrompt;

                return GetOption(NativeMethods.FOS.FOS_OVERWRITEPROMPT);
            }
            set
            {
                if (DownlevelDialog != null)
                    ((SaveFileDialog)DownlevelDialog).OverwritePrompt = value;
                else
                    SetOption(NativeMethods.FOS.FOS_OVERWRITEPROMPT, value);
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Resets all properties and settings to their default values.
        /// </summary>
        public override void Reset()
        {
            // Only the native option set needs OverwritePrompt put back to true, to match its
            // DefaultValue.
            base.Reset();

            if (DownlevelDialog == null)
                OverwritePrompt = true;
        }

        /// <summary>
        /// Opens the file selected by the user, with read/write permission. The file is
        /// opened in <see cref="FileMode.Create"/> mode, so the the selected file will be
        /// truncated if it already exists or a new file created if it doesn't exist. 
        /// </summary>
        /// <returns>
        ///  A <see cref="Stream"/> with read/write permission for the file selected by the user.
        /// </returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000",
            Justification = "FileStream is a return value.")]
        public Stream OpenFile()
        {
            // The caller owns the returned stream and must dispose it.
            if (DownlevelDialog != null)
                return ((SaveFileDialog)DownlevelDialog).OpenFile();

            string filename = FileName;
            // FileMode.Create truncates an existing file to zero length and creates a missing one.
            return new FileStream(filename, FileMode.Create, FileAccess.ReadWrite);
        }

        #endregion
        #region Protected Methods

        /// <remarks>
        /// This method implements the OK button being double-clicked from the Common Item Dialog window, and also performs shell-style validation for the selected item.
        /// </remarks>
        protected override void OnFileOk(System.ComponentModel.CancelEventArgs e)
        {
            // Prompts are raised here only for the native dialog. The downlevel dialog does its
            // own checks.
            if (DownlevelDialog == null)
            {
                // Shell-style behavior: prompt the user if the file doesn't exist.
                if (CheckFileExists && !File.Exists(FileName))
                {
                    // The message is informational only. Setting e.Cancel keeps the dialog open,
                    // and the return skips the create prompt and the base handling.
                    PromptUser(
                        ComDlgResources.FormatString(
                            ComDlgResources.ComDlgResourceId.FileNotFound, Path.GetFileName(FileName)),
                        MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    e.Cancel = true;
                    return;
                }

                // More shell-style behavior: prompt if the file doesn't exist.
                if (CreatePrompt && !File.Exists(FileName))
                {
                    // PromptUser returning false, including on the default No, cancels so the user
                    // can pick another name.
                    if (!PromptUser(
                        ComDlgResources.FormatString(
                        ComDlgResources.ComDlgResourceId.CreatePrompt, Path.GetFileName(FileName)),
                        MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No))
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            // Reached only when no check cancelled, or when the downlevel dialog is in use.
            base.OnFileOk(e);
        }

        #endregion

        /// <summary>
        /// Creates the native COM save dialog object and hands it back through its IFileDialog
        /// interface.
        /// </summary>
        internal override IFileDialog CreateFileDialog()
        {
            return (NativeFileSaveDialog)new FileSaveDialogRCW();
        }
    }
}
