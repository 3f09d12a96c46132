/*
 * Holds the status-file values ReadStatusFile fills in; unset fields stay empty or zero.
 */
namespace LogStormStudio.Ctrl.OutputFiles
{
    public class StatusInfo
    {
        public string Time = "";
        public string Runs = "";
        public ulong NrOfSamples = 0;
        public ulong OverFlows = 0;       
        public uint NrOutputFiles = 0;  
    }
}
