using static LogStormStudio.Ctrl.PrjFile.ReadSupport;
using LogStormStudio.Wnd.GTKWave;
using System.Windows;
using System;

namespace LogStormStudio.Ctrl.PrjFile
{
	/// <summary>
	/// Reads the [GTKWaveCfg] section back into the GTKWave window, which is taken from the main
	/// window; the mirror of WriteGTKWaveCfg. True/False are read by RdEnable. Unknown keys are ignored and every key returns 0.
	/// </summary>
	internal class ReadGTKWaveCfg : ReadTrigger
	{
		GTKWave gtkWave;

		public ReadGTKWaveCfg()
		{
			MainWnd mw = (MainWnd)Application.Current.MainWindow;

			gtkWave = mw.mainCtrl.gTKWave;
		}

		public override int DecodeFields()
		{
			switch (field)
			{
				case "DisplayAllSamples":
					gtkWave.displayAllSamplesCheckBox.IsChecked = RdBool(gtkWave.displayAllSamplesCheckBox.IsChecked == true);
					break;
				case "FirstSample":
					if (values.Count < 1) break;
					gtkWave.FirstSample = UInt32.Parse(values[0].Data);
					break;
				case "LastSample":
					if (values.Count < 1) break;
					gtkWave.LastSample = UInt32.Parse(values[0].Data);
					break;
				case "DisplayRawSamples":
					gtkWave.displayRawSamples.IsChecked = RdBool(gtkWave.displayRawSamples.IsChecked == true);
					break;
				case "AvailableGroups":
					RdGroups(gtkWave.availableGroups);
					break;
				case "SelectedGroups":
					RdGroups(gtkWave.selectedGroups);
					break;
				case "SortSelectedGroups":
					gtkWave.sortGroupsListCheckBox.IsChecked = RdBool(gtkWave.sortGroupsListCheckBox.IsChecked == true);
					break;
				default:
					break;
			}
			return 0;
		}

		private bool RdBool(bool current)
		{
			RdEnable(ref current);
			return current;
		}

		/// <summary>
		/// The list is replaced by one item per quoted group name, in file order.
		/// </summary>
		private void RdGroups(ItemList itemList)
		{
			itemList.Clear();

			for (int i = 0; i < values.Count; i++)
			{
				if (values[i].IsString)
				{
					itemList.Add(new Item(values[i].Data));
				}
			}
		}
	}
}
