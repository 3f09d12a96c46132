using LogStormStudio.Ctrl.Configuration;

namespace LogStormStudio.Ctrl.PrjFile
{
  /// <summary>
  /// Reads the [DebugModes] section written by WriteDebugModes into configStore.debugModes.
  /// "True" and "False" are recognised; another word or no value keeps the flag. Unknown keys are
  /// ignored and every key returns 0.
  /// </summary>
  class ReadDebugModes : ReadSection
  {
    public override int DecodeFields()
    {
      switch (ReadSupport.field)
      {
        case "DisableLoadFirmware":
          configStore.debugModes.DisbaleLoadFirmware = RdBool(configStore.debugModes.DisbaleLoadFirmware);
          break;
        case "UseDebugCounter":
          configStore.debugModes.UseDebugCounter = RdBool(configStore.debugModes.UseDebugCounter);
          break;
      }
      return 0;
    }

    private bool RdBool(bool current)
    {
      if (ReadSupport.values.Count < 1)
      {
        return current;
      }

      switch (ReadSupport.values[0].Data)
      {
        case "True":
          return true;
        case "False":
          return false;
        default:
          return current;
      }
    }
  }
}
