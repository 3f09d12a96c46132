using System.Windows.Controls;

namespace LogStormStudio.Uc.ConfigTrigger
{
    /// <summary>
    /// Interaction logic for ConfigTriggerLabelCommon.xaml. The sample and fetch captions are
    /// dimmed together with their fields by ConfigTrigger and ConfigTriggerCommon.
    /// </summary>
    public partial class ConfigTriggerLabelCommon : UserControl
    {
        public ConfigTriggerLabelCommon()
        {
            InitializeComponent();
        }
    }
}
