/*
 * Holds application-wide settings and state as public fields, such as the selected device and
 * voltage, the run status and the project names. SetProjectFileName keeps ProjectName in step with
 * the path. For example, C:\prj\demo.cfg gives demo.
 */
using System.Windows.Controls;

namespace LogStormStudio
{
    public class Registry
    {
        public const uint   SERNUM_LENGTH = 11;
        public string       SelectedDevice = "";
        public ushort       SelectedVoltage = 3300;
        public bool         ExternalVoltage;
        public bool         Running;
        public string       ProjectFileName = "";
        public string       ProjectName = "";
        public bool         ProjectModified = true;
        public ListView     currentListView;
        public ulong        NrOfSamples;
        public ulong        NrOutputFiles;

        public void SetProjectFileName(string name)
        {
            ProjectFileName = name;
            ProjectName = ProjectFileName;
            int i = 0;
            // The test is > 0, so a backslash at index 0 is not stripped.
            if ((i = ProjectName.LastIndexOf('\\')) > 0)
            {
                ProjectName = ProjectName.Substring(i + 1);
            }
            // Only the last dot counts, so "a.b.c" gives "a.b". A leading dot is kept, so ".cfg"
            // stays ".cfg".
            if ((i = ProjectName.LastIndexOf('.')) > 0)
            {
                ProjectName = ProjectName.Substring(0, i);
            }
        }
    }
}
