/*
 * Fills a combo box with one entry per output file, each labelled with the sample range that file
 * covers. Invalidate reads the current split size and unit from the main window's logging config
 * and empties the list if either changed since the last call. It then appends entries only for
 * files not yet listed, and selects the first entry when nothing is selected. Labels are built by
 * MakeComboBoxText from the stored split size and unit, so those fields must be updated before any
 * items are added.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;


namespace LogStormStudio.Ctrl.OutputFiles
{
    //----------------------------------
    class DisplayControlSelectOutputFile
    {
		private DisplayControlStatus displayControlStatus;
		private LogStormStudio.Uc.Result.SelectOutputFileUC selectOutputFileUC;
        private uint splitSize;
        private uint splitSizeUnit;


        public DisplayControlSelectOutputFile(ref DisplayControlStatus displayControlStatus, ref LogStormStudio.Uc.Result.SelectOutputFileUC selectOutputFileUC) 
        {
			this.displayControlStatus = displayControlStatus;
			this.selectOutputFileUC = selectOutputFileUC;
		}
		//-------------------------------------

		public void Clear() 
        {
			selectOutputFileUC.selectOutputFileComboBox.Items.Clear();
		}
		//-------------------------------------
		
		public void Invalidate() 
        {
            MainWnd mw = (MainWnd)Application.Current.MainWindow;
            uint newSplitSize = mw.configStore.logging.SplitSize;
            uint newSplitSizeUnit = mw.configStore.logging.SplitSizeUnit;

            // Labels already in the list were built from the old split settings, so they are all
            // dropped and rebuilt. Both fields start at 0, so the first call with a nonzero
            // setting clears the list.
            if (splitSize != newSplitSize || splitSizeUnit != newSplitSizeUnit)
            {
                Clear();
            }

            splitSize = newSplitSize;
            splitSizeUnit = newSplitSizeUnit;

            // Starts from the current item count, so repeated calls only add labels for files that
            // appeared since the last call.
            for (int i = selectOutputFileUC.selectOutputFileComboBox.Items.Count; i < displayControlStatus.GetNrOutputFiles(); i++)
            {
                selectOutputFileUC.selectOutputFileComboBox.Items.Add(MakeComboBoxText(i));
            }
  
            // Keeps an existing selection and picks the first file only when nothing is selected.
            if (selectOutputFileUC.selectOutputFileComboBox.Items.Count != 0 && selectOutputFileUC.selectOutputFileComboBox.SelectedIndex  == -1)
            {
                selectOutputFileUC.selectOutputFileComboBox.SelectedIndex = 0;
            }
        }

        //-------------------------------------

        private string MakeComboBoxText(int fileNr)
        {
            string text = "";
            string sizeText = "";

            // An unknown unit leaves the suffix empty, so labels show bare numbers.
            switch (splitSizeUnit)
            {
                case Configuration.Logging.SPLIT_SIZE_UNIT_KSAMPLES: sizeText = "Ks"; break;
                case Configuration.Logging.SPLIT_SIZE_UNIT_MSAMPLES: sizeText = "Ms"; break;
                case Configuration.Logging.SPLIT_SIZE_UNIT_GSAMPLES: sizeText = "Gs"; break;
            }

            // Example with splitSize 10 and unit Ms: file 0 gives "1 to 10Ms" and file 2 gives
            // "20Ms+1 to 30Ms".
            text += fileNr == 0 ? "" : (fileNr * splitSize).ToString() + sizeText + "+";
            text += "1 to ";
            text += ((fileNr + 1) * splitSize).ToString() + sizeText;
            return text;
        }

    }

}
