// Plain stand-in for the Ookii.Dialogs native declarations that the dialog and safe handle code
// name. The COM types are bare declarations: the native dialog path is never reached.
using System;
using System.Runtime.InteropServices;

namespace LogStormStudio.Wnd.OokiiDialogs
{
    internal static class NativeMethods
    {
        [Flags]
        public enum FOS : uint
        {
            FOS_OVERWRITEPROMPT = 0x2,
            FOS_CREATEPROMPT = 0x2000
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll")]
        public static extern void ReleaseActCtx(IntPtr hActCtx);
    }

    internal interface IFileDialog
    {
    }

    internal interface NativeFileSaveDialog : IFileDialog
    {
    }

    internal class FileSaveDialogRCW
    {
    }
}
