/*
 * Decodes one start or validation trigger field from the project file. The field name in
 * ReadSupport.field selects the reader, and the value goes into the target pattern only when that
 * reader returns 0. The validation reader inherits the whole decoding and only points it at
 * another pattern.
 */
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
            return DecodePattern(configStore.trigger.triggerPatternStart);
        }

        protected int DecodePattern(TriggerPattern pattern)
        {
            bool MyEnable = false;
            uint MyMask = 0;
            uint[] MySensitivity = null;

            int MyRes = 0;
            switch (ReadSupport.field)
            {
                case "Enable":
                    MyRes = RdEnable(ref MyEnable);
                    // On a read error the pattern keeps its previous value and the error code is
                    // returned.
                    if (MyRes != 0) break;
                    pattern.Enable = MyEnable;
                    break;
                case "TrigMask":
                    MyRes = RdTrigMask(ref MyMask);
                    if (MyRes != 0) break;
                    pattern.Mask = MyMask;
                    break;
                case "Sensitivity":
                    // The buffer has room for every trigger, and the pattern takes this new array
                    // only when the read succeeds.
                    MySensitivity = new uint[TriggerPattern.NR_OF_TRIGGERS];
                    MyRes = RdSensitivity(ref MySensitivity);
                    if (MyRes != 0) break;
                    pattern.Sensitivity = MySensitivity;
                    break;
            }
            return MyRes;
        }
    }

	/// <summary>
	/// Validation-trigger fields. Unlisted field names are ignored and return 0.
	/// </summary>
	class ReadTriggerValidation : ReadTriggerStart
	{
        public override int DecodeFields()
        {
            return DecodePattern(configStore.trigger.triggerPatternValid);
        }
    }
}
