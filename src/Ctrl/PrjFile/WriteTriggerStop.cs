/*
 * Writes the stop-trigger section of the project file: a banner, then a [TrigStopCfg] block with
 * the enable flag, mask and sensitivity. The mask and sensitivity are turned into text by helpers
 * inherited from WriteTrigger.
 */
using LogStormStudio.Ctrl.Configuration;

namespace LogStormStudio.Ctrl.PrjFile
{
  class WriteTriggerStop : WriteTrigger
  {
      
    public override void WriteHeader()
    {
      msg  = "##############################\n";
      msg += "# Trigger Stop Configuration #\n";
      msg += "##############################\n";
      msg += "\n";

      file.Write(msg);

    }

    public override void WriteData()
    {
      msg = "[TrigStopCfg]\n";
      msg += "Enable      = " + configStore.trigger.triggerPatternStop.Enable + "\n";
      msg += "TrigMask    = " + TriggerMaskToString(configStore.trigger.triggerPatternStop.Mask) + "\n";
      msg += "Sensitivity = " + SensitivityToString(configStore.trigger.triggerPatternStop.Sensitivity) + "\n";
      msg += "\n";

      file.Write(msg);
   }

  }
}
