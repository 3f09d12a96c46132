/*
 * Writes the debug-mode section of the project file: a banner, then a [DebugModes] block with two
 * key = value lines and a blank line. Each part is built in the inherited msg buffer and written
 * to the inherited file.
 */
using LogStormStudio.Ctrl.Configuration;

namespace LogStormStudio.Ctrl.PrjFile
{
  class WriteDebugModes : WriteSection
  {

    public override void WriteHeader()
    {
      msg  = "#############################\n";
      msg += "# Debug Modes Configuration #\n";
      msg += "#############################\n";
      msg += "\n";

      file.Write(msg);
    }

    public override void WriteData()
    {
      msg = "[DebugModes]\n";
      msg += "DisableLoadFirmware = " + configStore.debugModes.DisbaleLoadFirmware + "\n";
      msg += "UseDebugCounter     = " + configStore.debugModes.UseDebugCounter + "\n";
      msg += "\n";

      file.Write(msg);
    }

  }
}
