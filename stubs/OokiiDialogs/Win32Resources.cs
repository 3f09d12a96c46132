// Plain stand-in for the Ookii.Dialogs string-resource reader. Only the native dialog path reads
// resources, and the stand-in has none, so the strings are not available.
using System;

namespace LogStormStudio.Wnd.OokiiDialogs
{
    internal class Win32Resources
    {
        private string module;

        public Win32Resources(string module)
        {
            this.module = module;
        }

        public string LoadString(uint id)
        {
            throw new NotSupportedException("String " + id + " of " + module + " is not available.");
        }

        public string FormatString(uint id, params string[] args)
        {
            return LoadString(id);
        }
    }
}
