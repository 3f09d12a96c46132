/*
 * Turns trigger settings into text. A combine mask becomes AND or OR, and an array of per-signal
 * sensitivity codes becomes one letter per signal.
 */
namespace LogStormStudio.Ctrl.PrjFile
{
    class WriteTrigger : WriteSection
    {
        public string TriggerMaskToString(uint mask)
        {
            // Any mask other than the two known constants yields an empty string.
            switch (mask)
            {
                case Configuration.TriggerPattern.MASK_AND:
                    return "AND";

                case Configuration.TriggerPattern.MASK_OR:
                    return "OR";

                default:
                    return "";
            }
        }

        public string SensitivityToString(uint[] sensitivity)
        {
            string sensitivityString = "";
            // Walks from the last element to the first, so the highest index is written leftmost:
            // {HIGH, DONT_CARE, RISING} becomes "RXH".
            for (int i = sensitivity.Length - 1; i >= 0; i--)
            {
                switch (sensitivity[i])
                {
                    case Configuration.TriggerPattern.SENSITIVITY_DONT_CARE:
                        sensitivityString += "X";
                        break;

                    case Configuration.TriggerPattern.SENSITIVITY_RISING:
                        sensitivityString += "R";
                        break;

                    case Configuration.TriggerPattern.SENSITIVITY_FALLING:
                        sensitivityString += "F";
                        break;

                    case Configuration.TriggerPattern.SENSITIVITY_TOGGLE:
                        sensitivityString += "T";
                        break;

                    case Configuration.TriggerPattern.SENSITIVITY_HIGH:
                        sensitivityString += "H";
                        break;

                    case Configuration.TriggerPattern.SENSITIVITY_LOW:
                        sensitivityString += "L";
                        break;

                    // Unknown codes add nothing, so the text can be shorter than the array, and
                    // its positions then no longer line up with the indices.
                    default:
                        sensitivityString += "";
                        break;
                }
            }
            return sensitivityString;
        }
    }
}
