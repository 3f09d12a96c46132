/*
 * Groups the four trigger parts, each created in the constructor so none of them is ever null
 * afterwards; Reset returns all four to their own defaults without replacing the objects.
 */
namespace LogStormStudio.Ctrl.Configuration
{
    /// <summary>
    /// The trigger settings: the common part and the start, stop and validation patterns.
    /// </summary>
    public class Trigger
    {
        public TriggerCommon triggerCommon;
        public TriggerPattern triggerPatternStart;
        public TriggerPattern triggerPatternStop;
        public TriggerPattern triggerPatternValid;

        public Trigger()
        {
            this.triggerCommon = new TriggerCommon();
            this.triggerPatternStart = new TriggerPattern();
            this.triggerPatternStop = new TriggerPattern();
            this.triggerPatternValid = new TriggerPattern();
        }

        public void Reset()
        {
            // The existing objects are reset in place, so references to these parts held elsewhere
            // stay valid.
            this.triggerCommon.Reset();
            this.triggerPatternStart.Reset();
            this.triggerPatternStop.Reset();
            this.triggerPatternValid.Reset();
        }
    }
}
