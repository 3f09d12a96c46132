/*
 * Holds two debug flags that both start false and are exposed through plain get/set properties.
 * Reset puts both back to false through the properties.
 */
namespace LogStormStudio.Ctrl.Configuration
{
    public class DebugModes
    {
        private bool disbaleLoadFirmware = false;
        private bool useDebugCounter = false;


        public bool DisbaleLoadFirmware
        {
            set { this.disbaleLoadFirmware = value; }
            get { return this.disbaleLoadFirmware; }
        }

        public bool UseDebugCounter
        {
            set { this.useDebugCounter = value; }
            get { return this.useDebugCounter; }
        }


        public void Reset()
        {
            this.DisbaleLoadFirmware = false;
            this.UseDebugCounter = false;
        }
    }
}
