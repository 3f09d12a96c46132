/*
 * Code-behind whose only work is loading the control's XAML layout in the constructor.
 */
using System.Windows.Controls;

namespace LogStormStudio.Uc.ConfigTrigger
{
    /// <summary>
    /// Interaction logic for ConfigTriggerLabelPattern.xaml
    /// </summary>
    public partial class ConfigTriggerLabelPattern : UserControl
    {
        public ConfigTriggerLabelPattern()
        {
            InitializeComponent();
        }
    }
}
