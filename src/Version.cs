/*
 * Holds the version as three constants; Get joins them with dots, giving "1.1.17".
 */
using System;

namespace LogStormStudio
{
    class Version
    {
        public const byte    Major   = 1;
        public const byte    Minor   = 1;
        public const ushort  BugFix  = 17;
        public string Get()
        {
            return Major + "." + Minor + "." + BugFix;
        }
    }
}
