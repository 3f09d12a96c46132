namespace LogStormStudio.Ctrl.PrjFile
{
    class WriteTrigger : WriteSection
    {
        /// <summary>
        /// Unknown operator values give an empty string rather than an error.
        /// </summary>
        public string TriggerMaskToString(uint mask)
        {
            switch (mask)
            {
                case (uint)Constants.BinaryOperator.AND:
                    return "AND";

                case (uint)Constants.BinaryOperator.OR:
                    return "OR";

                default:
                    return "";
            }
        }

        /// <summary>
        /// Writes the highest index first, so probe 0 is the last character; for {X, R, H} the
        /// result is "HRX". Unknown values add nothing, so the string can be shorter than the
        /// array.
        /// </summary>
        public string SensitivityToString(uint[] sensitivity)
        {
            string sensitivityString = "";
            for (int i = sensitivity.Length - 1; i >= 0; i--)
            {
                switch (sensitivity[i])
                {
                    case (uint)Constants.Sensitivity.X:
                        sensitivityString += "X";
                        break;

                    case (uint)Constants.Sensitivity.R:
                        sensitivityString += "R";
                        break;

                    case (uint)Constants.Sensitivity.F:
                        sensitivityString += "F";
                        break;

                    case (uint)Constants.Sensitivity.T:
                        sensitivityString += "T";
                        break;

                    case (uint)Constants.Sensitivity.H:
                        sensitivityString += "H";
                        break;

                    case (uint)Constants.Sensitivity.L:
                        sensitivityString += "L";
                        break;

                    default:
                        sensitivityString += "";
                        break;
                }
            }
            return sensitivityString;
        }
    }
}
