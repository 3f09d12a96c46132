/*
 * A user control whose combo box binds to the names in the main window's run history. Refresh
 * rebuilds that list and runs once at construction.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using LogStormStudio.Wnd.Main;
using System.Windows;

namespace LogStormStudio.Wnd.I2C
{
	public partial class HistoryUC : UserControl
	{
		MainWnd mw;
		ObservableCollection<string>_HistoryList = new ObservableCollection<string>();

		public HistoryUC()
		{
			InitializeComponent();
			mw = (MainWnd)Application.Current.MainWindow;
			
			historyComboBox.DataContext = this;

			Refresh();
		}

		public void Refresh()
		{
			// Clearing and refilling the same collection keeps the binding attached and notifies
			// the combo box.
			_HistoryList.Clear();
			for(int i=0; i<mw.RunHistory.runHistoryList.Count; i++)
			{
				_HistoryList.Add(mw.RunHistory.runHistoryList[i].Name);
			}
		}

		public ObservableCollection<string> HistoryList
		{
			get { return _HistoryList; }
		}
	}
}
