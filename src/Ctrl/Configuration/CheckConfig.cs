using System;
using System.Windows;

namespace LogStormStudio.Ctrl.Configuration
{
    /// <summary>
    /// Checks the settings a job uses against the MIN/MAX bounds of Logging and TriggerCommon
    /// before the job is started. The setters store any value, so this is the only check.
    /// </summary>
    public class CheckConfig
    {
        public CheckConfig()
        {
        }

        /// <summary>
        /// Shows one message for the first value out of range and returns false; true when all
        /// checked values are in range. Settings the job does not use are not checked.
        /// </summary>
        public bool IsValid(ref ConfigStore configStore)
        {
            Logging logging = configStore.logging;
            TriggerCommon triggerCommon = configStore.trigger.triggerCommon;

            if (logging.LoggingType == Logging.LOG_TYPE_NR_OF_TRIGGERS)
            {
                if (!InRange("Number of triggers", logging.NrOfTriggers, Logging.MIN_NR_OF_TRIGGERS, Logging.MAX_NR_OF_TRIGGERS))
                    return false;
            }

            if (!InRange("Clock division", logging.ClockDivision, Logging.MIN_CLOCK_DIVISION, Logging.MAX_CLOCK_DIVISION))
                return false;

            if (!InRange("Split size", logging.SplitSize, Logging.MIN_SPLIT_SIZE, Logging.MAX_SPLIT_SIZE))
                return false;

            if (triggerCommon.TriggerType == TriggerCommon.TRIGGER_TYPE_NR_OF_SAMPLES)
            {
                if (!InRange("Number of samples", triggerCommon.NumberOfSamples, TriggerCommon.MIN_NR_OF_SAMPLES, TriggerCommon.MAX_NR_OF_SAMPLES))
                    return false;
            }

            if (configStore.trigger.triggerPatternStart.Enable)
            {
                if (!InRange("Pre-fetching", triggerCommon.PreFetch, TriggerCommon.MIN_PRE_FETCH, TriggerCommon.MAX_PRE_FETCH))
                    return false;
            }

            if (configStore.trigger.triggerPatternStop.Enable)
            {
                if (!InRange("Post-fetching", triggerCommon.PostFetch, TriggerCommon.MIN_POST_FETCH, TriggerCommon.MAX_POST_FETCH))
                    return false;
            }

            return true;
        }

        private bool InRange(string name, UInt64 value, UInt64 min, UInt64 max)
        {
            if ((value >= min) && (value <= max))
                return true;

            string msg = name + " must be in the range " + min.ToString() + " to " + max.ToString() + ".";
            MessageBox.Show(msg, "Configuration Error", MessageBoxButton.OK, MessageBoxImage.Error);

            return false;
        }
    }
}
