/*
 * Decodes the fields of the stop trigger section. It reuses the ReadTrigger readers and copies
 * each result into configStore.trigger.triggerPatternStop only when the reader returns 0.
 */
using LogStormStudio.Ctrl.Configuration;

namespace LogStormStudio.Ctrl.PrjFile
{
	class ReadTriggerStop : ReadTrigger
	{
        public override int DecodeFields()
        {
            bool MyEnable = false;
            uint MyMask = 0;
            uint[] MySensitivity = null;

            int MyRes = 0;
            // Field names not listed are ignored and return 0.
            switch (ReadSupport.field)
            {
                case "Enable":
                    MyRes = RdEnable(ref MyEnable);
                    if (MyRes != 0) break;
                    configStore.trigger.triggerPatternStop.Enable = MyEnable;
                    break;
                case "TrigMask":
                    MyRes = RdTrigMask(ref MyMask);
                    if (MyRes != 0) break;
                    configStore.trigger.triggerPatternStop.Mask = MyMask;
                    break;
                case "Sensitivity":
                    // A fresh array is allocated per Sensitivity line, so the stored pattern never
                    // shares an array with an earlier one.
                    MySensitivity = new uint[TriggerPattern.NR_OF_TRIGGERS];
                    MyRes = RdSensitivity(ref MySensitivity);
                    if (MyRes != 0) break;
                    configStore.trigger.triggerPatternStop.Sensitivity = MySensitivity;
                    break;
            }
            return MyRes;
        }
    }
}
