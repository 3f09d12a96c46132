using System.Windows.Controls;

namespace LogStormStudio.Wnd.Main
{
    /// <summary>
    /// Status bar of the main window: job state, job time, clock frequency and the device,
    /// project-defined and project-saved icons.
    /// </summary>
    public partial class StatusBar : UserControl
    {
        public StatusBar()
        {
            InitializeComponent();
        }
    }
}
