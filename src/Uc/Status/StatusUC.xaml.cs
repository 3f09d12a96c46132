using System.Windows.Controls;

namespace LogStormStudio.Uc.Status
{
	/// <summary>
	/// Interaction logic for StatusUC.xaml
	/// </summary>
	public partial class StatusUC : UserControl
	{
		/// <summary>
		/// Holds the status labels for elapsed time, samples, runs and overflows.
		/// </summary>
		public StatusUC()
		{
			InitializeComponent();
		}
	}


}
