using LogStormStudio.Ctrl.Configuration;

namespace LogStormStudio.Ctrl.PrjFile
{
  /// <summary>
  /// Reads the [DebugModes] section written by WriteDebugModes into configStore.debugModes.
  /// "True" and "False" are recognised (RdEnable); another word or no value keeps the flag.
  /// Unknown keys are ignored and every key returns 0.
  /// </summary>
  class ReadDebugModes : ReadTrigger
  {
    public override int DecodeFields()
    {
      bool MyEnable;

      switch (ReadSupport.field)
      {
        case "DisableLoadFirmware":
          MyEnable = configStore.debugModes.DisbaleLoadFirmware;
          RdEnable(ref MyEnable);
          configStore.debugModes.DisbaleLoadFirmware = MyEnable;
          break;
        case "UseDebugCounter":
          MyEnable = configStore.debugModes.UseDebugCounter;
          RdEnable(ref MyEnable);
          configStore.debugModes.UseDebugCounter = MyEnable;
          break;
      }
      return 0;
    }
  }
}
