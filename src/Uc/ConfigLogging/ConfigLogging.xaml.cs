using System.Windows.Controls;

namespace LogStormStudio.Uc.ConfigLogging
{
	/// <summary>
	/// Interaction logic for ConfigLogging.xaml. The fields bind two-way to the Logging object set
	/// as DataContext; only the clock frequency is read-only.
	/// </summary>
	public partial class ConfigLogging : UserControl
	{
		public ConfigLogging()
		{
			InitializeComponent();
		}
	}
}
