using LogStormStudio.Ctrl.Configuration;

namespace LogStormStudio.Ctrl.PrjFile
{
	/// <summary>
	/// Start-trigger fields. Unlisted field names are ignored and return 0.
	/// </summary>
	class ReadTriggerStart : ReadTrigger
	{
        public override int DecodeFields()
        {
            bool MyEnable = false;
            uint MyMask = 0;
            uint[] MySensitivity = null;

            int MyRes = 0;
            switch (ReadSupport.field)
            {
                case "Enable":
                    MyRes = RdEnable(ref MyEnable);
                    if (MyRes != 0) break;
                    configStore.trigger.triggerPatternStart.Enable = MyEnable;
                    break;
                case "TrigMask":
                    MyRes = RdTrigMask(ref MyMask);
                    if (MyRes != 0) break;
                    configStore.trigger.triggerPatternStart.Mask = MyMask;
                    break;
                case "Sensitivity":
                    MySensitivity = new uint[20];
                    MyRes = RdSensitivity(ref MySensitivity);
                    if (MyRes != 0) break;
                    configStore.trigger.triggerPatternStart.Sensitivity = MySensitivity;
                    break;
            }
            return MyRes;
        }
    }

	/// <summary>
	/// Validation-trigger fields. Unlisted field names are ignored and return 0.
	/// </summary>
	class ReadTriggerValidation : ReadTrigger
	{
        public override int DecodeFields()
        {
            bool MyEnable = false;
            uint MyMask = 0;
            uint[] MySensitivity = null;

            int MyRes = 0;
            switch (ReadSupport.field)
            {
                case "Enable":
                    MyRes = RdEnable(ref MyEnable);
                    if (MyRes != 0) break;
                    configStore.trigger.triggerPatternValid.Enable = MyEnable;
                    break;
                case "TrigMask":
                    MyRes = RdTrigMask(ref MyMask);
                    if (MyRes != 0) break;
                    configStore.trigger.triggerPatternValid.Mask = MyMask;
                    break;
                case "Sensitivity":
                    MySensitivity = new uint[20];
                    MyRes = RdSensitivity(ref MySensitivity);
                    if (MyRes != 0) break;
                    configStore.trigger.triggerPatternValid.Sensitivity = MySensitivity;
                    break;
            }
            return MyRes;
        }
    }
}
