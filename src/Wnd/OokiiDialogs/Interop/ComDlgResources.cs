/*
 * Reads strings by resource id from the resource table of comdlg32.dll, through one Win32Resources
 * instance created when the class is first used. FormatString fills its arguments into the loaded
 * string.
 */
namespace LogStormStudio.Wnd.OokiiDialogs.Interop
{
    internal static class ComDlgResources
    {
        private static Win32Resources _resources = new Win32Resources("comdlg32.dll");

        public static string LoadString(ComDlgResourceId id)
        {
            return _resources.LoadString((uint)id);
        }

        public static string FormatString(ComDlgResourceId id, params string[] args)
        {
            return _resources.FormatString((uint)id, args);
        }

        public enum ComDlgResourceId
        {
            OpenButton = 370,
            //
            // File Open and Save As common resources
            //
            Open = 384,
            FileNotFound = 391,
            CreatePrompt = 402,
            ReadOnly = 427,
            ConfirmSaveAs = 435
        }
    }
}
