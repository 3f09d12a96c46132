/*
 * Writes the "[GTKWaveCfg]" section of the project file from the current state of the GTKWave
 * window's controls. The constructor takes that control from the application's main window, so an
 * instance can only be built once the main window and its mainCtrl exist. Each Make...Str helper
 * turns one control into text: checkboxes become "True" or "False", the sample bounds use
 * ToString, and the two group lists become space-separated quoted names. WriteHeader and WriteData
 * each build the inherited msg and write it to the inherited file.
 */
using LogStormStudio.Wnd.GTKWave;
using System.Windows;
using System;

namespace LogStormStudio.Ctrl.PrjFile
{
	internal class WriteGTKWaveCfg : WriteSection
	{
		GTKWave gtkWave;

		public WriteGTKWaveCfg()
		{
			MainWnd mw = (MainWnd)Application.Current.MainWindow;

			gtkWave = mw.mainCtrl.gTKWave;
		}

		public override void WriteHeader()
		{
			msg = "#########################\n";
			msg += "# GTKWave Configuration #\n";
			msg += "#########################\n";
			msg += "\n";

			file.Write(msg); 
		}

		public override void WriteData()
		{
			msg = "[GTKWaveCfg]\n";
			// The padding after each key lines the "=" signs up in one column of the written file.
			msg += "DisplayAllSamples" + "  = " + MakeDisplayAllSamplesStr() + "\n";
			msg += "FirstSample"       + "        = " + MakeFirstSampleStr() + "\n";
			msg += "LastSample"        + "         = " + MakeLastSampleStr() + "\n";
			msg += "DisplayRawSamples" + "  = " + MakeDisplayRawSamplesStr() + "\n";
			msg += "AvailableGroups"   + "    = " + MakeAvailableGroupsStr() + "\n";
			msg += "SelectedGroups"    + "     = " + MakeSelectedGroupsStr() + "\n";
			msg += "SortSelectedGroups" + " = " + MakeSortSelectedGroupsStr() + "\n";
			msg += "\n";
			
			file.Write(msg); 
		}

		private String MakeDisplayAllSamplesStr()
		{
			// IsChecked is a nullable bool, so comparing with true writes an indeterminate (null)
			// checkbox as "False".
			if (gtkWave.displayAllSamplesCheckBox.IsChecked==true)
			{
				return "True";
			}
			else
			{
				return "False";
			}
		}

		private String MakeFirstSampleStr()
		{
			return gtkWave.FirstSample.ToString();
		}

		private String MakeLastSampleStr()
		{
			return gtkWave.LastSample.ToString();
		}

		private String MakeDisplayRawSamplesStr()
		{
			if (gtkWave.displayRawSamples.IsChecked == true)
			{
				return "True";
			}
			else
			{
				return "False";
			}
		}

		private String MakeAvailableGroupsStr()
		{
			String str = "";
			int nelements = gtkWave.availableGroups.Count;
			for(int i = 0; i < nelements; i++)
			{
				// Each name is wrapped in quotes, and a space goes only between names. For
				// example, groups A and B give "A" "B" and an empty list gives an empty string.
				str += "\"" + gtkWave.availableGroups[i].Name + "\"";
				if (i<nelements-1) {str += " ";}
			}
			return str;
		}

		private String MakeSelectedGroupsStr()
		{
			String str = "";
			int nelements = gtkWave.selectedGroups.Count;
			for(int i = 0; i < nelements; i++)
			{
				str += "\"" + gtkWave.selectedGroups[i].Name + "\"";
				if (i<nelements-1) {str += " ";}
			}
			return str;
		}

		private String MakeSortSelectedGroupsStr()
		{
			if (gtkWave.sortGroupsListCheckBox.IsChecked == true)
			{
				return "True";
			}
			else
			{
				return "False";
			}
		}
	}
}
