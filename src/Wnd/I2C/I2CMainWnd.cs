/*
 * Shows the decoded I2C transfers of one run, chosen in the history combo box, for a single
 * decoder. Invalidate reads the run's status file and re-runs the decoder through I2CProgressWnd
 * when the decoder was modified or no complete pair of result files exists. It then opens the
 * first transfer and data files through I2CFileCache and fills the list through I2CDisplayControl.
 * The constructor hooks the combo box and main-window events that reload the view or close the
 * window, and Window_Closed removes those same handlers. statusInfo, filled by Invalidate, drives
 * the file-count loops and the GTKWave sample range.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.IO;

using LogStormStudio.Ctrl;
using LogStormStudio.Ctrl.OutputFiles;

using LogStormStudio.Wnd.DevSel;
using LogStormStudio.Decoders;
using LogStormStudio.Decoders.Wnd.I2C;
using LogStormStudio.Decoders.I2C;
using LogStormStudio.Uc.Runs;
using LogStormStudio.Wnd.OokiiDialogs;

namespace LogStormStudio.Wnd.I2C
{
    /// <summary>
    /// Interaction logic for I2CMainWnd.xaml
    /// </summary>
    public partial class I2CMainWnd : Window
    {
        MainWnd mw;                         // needed for most operations
        I2CDisplayControl i2cDisplayControl; // item selected in list view ==> update details view
        /// <summary>
        /// Recreated on every Invalidate for the selected run's files.
        /// </summary>
        I2CFileCache i2cFileCache;

        /// <summary>
        /// Filled from the run's .sts file in Invalidate. NrOutputFiles bounds the file loops, and
        /// NrOfSamples sets the GTKWave range.
        /// </summary>
        StatusInfo statusInfo = new StatusInfo();

        DefinedDecoderI2C definedDecoder;

        String outputdirName = "";          // this save dir + probe dir
        String projectName = "";            // this save name
        String transferFile = "";           // this save dir + probe .bin file
        String dataFile = "";               // this save dir + probe .bin file

        /// <summary>
        /// Set by Run_Click, so only a run started from this window moves the selection to the
        /// newest run when the device goes idle.
        /// </summary>
        bool running = false;
        /// <summary>
        /// Guards Invalidate against re-entry; every return path clears it.
        /// </summary>
        bool invalidating = false;

        /// <summary>
        /// The last CSV name chosen, offered again by the next export dialog.
        /// </summary>
        String csvFileName = "";

        public I2CMainWnd(DefinedDecoderI2C definedDecoder)
        {
            InitializeComponent();

            mw = (MainWnd)App.Current.MainWindow;

            this.definedDecoder = definedDecoder;

            // For example, a decoder named Bus1 on probes 3 and 4 appends " - Name = Bus1 - SCL =
            // probe 3, SDA = probe 4" to the title.
            Title           = Title + " - Name = " + definedDecoder.Name;
            Title = Title + " - SCL = probe " + definedDecoder.ProbeNrSCL + ", SDA = probe " + definedDecoder.ProbeNrSDA;

            // set current selected run
            historyUC.historyComboBox.SelectedIndex = mw.RunHistory.runsListView.SelectedIndex;

            // when a new run select

            historyUC.historyComboBox.AddHandler(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, new RoutedEventHandler(historyComboBox_SelectionChanged));

            // when a completed run

            mw.AddHandler(MainWnd.DeviceIdleEvent, new RoutedEventHandler(historyComboBox_SelectLast));

            // when a new project
            mw.AddHandler(MainWnd.NewProjectEvent, new RoutedEventHandler(CloseWindow));

            // when a RunHistory List is updates (to keep combo box in sinc and not loose a new sellection)
            mw.RunHistory.AddHandler(RunHistoryUC.PopulatedEvent, new RoutedEventHandler(historyComboBox_Populate));
        }

        public void SetOutputDirName(String dirName)
        {
            outputdirName = dirName;
        }

        public void SetProjectName(String projectName)
        {
            this.projectName = projectName;
        }

        /// <summary>
        /// Deletes the transfer (_i2ct.bin) and data (_i2cd.bin) files for output files 1 to
        /// NrOutputFiles of the run. With project P and decoder D, file 2 is P_2_D_i2ct.bin and
        /// P_2_D_i2cd.bin. Files that do not exist are skipped. The first failed delete shows the
        /// error and returns its code without trying the rest. The null check is on the combo
        /// selection, not on runDir.
        /// </summary>
        private int DeleteBinFiles(String runDir)
        {
            if (historyUC.historyComboBox.SelectedItem == null)
            {
                return ReturnCodes.I2C_MISSING_HISTORY;
            }

            String[] existing = Directory.GetFiles(outputdirName + @"\" + runDir);

            String name = definedDecoder.Name;

            for (UInt64 i = 1; i <= statusInfo.NrOutputFiles; i++)
            {
                String fileName = outputdirName + @"\" + runDir + @"\" + projectName + "_" + i + "_" + name + "_i2ct.bin";

                // Contains compares whole path strings, so the built name must match the form
                // Directory.GetFiles returns for the same directory string.
                if (existing.Contains(fileName))
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return ReturnCodes.FILE_I2C_TRANSFER_DELETE_ERROR;
                    }
                }


                fileName = outputdirName + @"\" + runDir + @"\" + projectName + "_" + i + "_" + name + "_i2cd.bin";

                if (existing.Contains(fileName))
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return ReturnCodes.FILE_I2C_DATA_DELETE_ERROR;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns false as soon as any output number has both its transfer and data file, so true
        /// means no complete pair exists. For example, file 1 with only _i2ct.bin and file 2 with
        /// both gives false; with NrOutputFiles 0 the result is true. Expects a run to be selected.
        /// </summary>
        private bool MissingBinFiles()
        {
            String runDir = historyUC.historyComboBox.SelectedItem.ToString();

            String[] existing = Directory.GetFiles(outputdirName + @"\" + runDir);

            String name = definedDecoder.Name;

            for (UInt64 i = 1; i <= statusInfo.NrOutputFiles; i++)
            {
                String transferName = outputdirName + @"\" + runDir + @"\" + projectName + "_" + i + "_" + name + "_i2ct.bin";
                String dataName = outputdirName + @"\" + runDir + @"\" + projectName + "_" + i + "_" + name + "_i2cd.bin";

                if (existing.Contains(transferName) && existing.Contains(dataName))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Blocks the calling thread, polling every 10 ms, until the progress window finishes;
        /// returns -1 if it was cancelled and 0 otherwise.
        /// </summary>
        private int Decode(String runDir)
        {
            int ret = 0;

            I2CProgressWnd progress = new I2CProgressWnd();
            progress.Go(definedDecoder, projectName, outputdirName, runDir, statusInfo);

            while (progress.IsBusy())
            {
                System.Threading.Thread.Sleep(10);
            }

            if (progress.IsCancelled())
            {
                ret = -1;
            }

            return ret;
        }

        /// <summary>
        /// Always points at output file number 1, so the list view and the CSV export use only the
        /// first transfer/data pair.
        /// </summary>
        private void MakeFileNames()
        {
            String runDir = historyUC.historyComboBox.SelectedItem.ToString();

            int outputFileNr = 1;
            String name = definedDecoder.Name;

            transferFile = outputdirName + @"\" + runDir + @"\" + projectName + "_" + outputFileNr + "_" + name + "_i2ct.bin";
            dataFile = outputdirName + @"\" + runDir + @"\" + projectName + "_" + outputFileNr + "_" + name + "_i2cd.bin";
        }

        public void Invalidate()
        {
            if (invalidating)
            {
                return;
            }

            invalidating = true;

            if (historyUC.historyComboBox.SelectedItem == null)
            {
                invalidating = false;
                return;
            }

            String dirName = historyUC.historyComboBox.SelectedItem.ToString();

            ReadStatusFile readStatusfile = new ReadStatusFile();
            // The status file must be read first, because MissingBinFiles and DeleteBinFiles loop
            // over statusInfo.NrOutputFiles.
            readStatusfile.ReadFile(outputdirName + @"\" + dirName + @"\" + projectName + ".sts", ref statusInfo);

            if (definedDecoder.Modified || MissingBinFiles())
            {
                // Old result files are deleted before decoding again; a failed delete leaves the
                // view as it was.
                if (DeleteBinFiles(dirName) != 0)
                {
                    invalidating = false;
                    return;
                }

                        
                // A cancelled decode removes the files of this run's numbering and closes the
                // window.
                if (Decode(dirName) != 0)
                {
                    DeleteBinFiles(dirName);
                    this.Close();
                    invalidating = false;
                    return;
                }
            }

            MakeFileNames();
            

            i2cFileCache = new I2CFileCache();
            i2cFileCache.SetFiles(ref transferFile, ref dataFile);

 
            i2cDisplayControl = new I2CDisplayControl(ref I2CTransfersListView, ref i2cFileCache);

            // Selects the first transfer, if any, and shows it in both the details view and the
            // data view; an empty list clears both views.
            if (I2CTransfersListView.listView.Items.Count != 0)
            {
                I2CTransfersListView.listView.SelectedIndex = 0;

                this.I2CDetailsUC.DataContext = I2CTransfersListView.listView.Items[0];
                this.I2CDataView.DataContext = I2CTransfersListView.listView.Items[0];
            }
            else
            {
                this.I2CDetailsUC.DataContext = null;
                this.I2CDataView.DataContext = null;
            }

            invalidating = false;
        }

        // Public methods from GUI
        private void Window_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element to its ListViewItem; a click
            // outside any item leaves the views unchanged.
            DependencyObject obj = (DependencyObject)e.OriginalSource;
            while (obj != null && !(obj is ListViewItem))
                obj = System.Windows.Media.VisualTreeHelper.GetParent(obj);
            if (obj == null)
                return;

            // The cast expects every list item to be an I2CTransfer.
            I2CTransfer clicked = (I2CTransfer)I2CTransfersListView.listView.ItemContainerGenerator.ItemFromContainer(obj);
            I2CDetailsUC.DataContext = clicked;
            I2CDataView.DataContext = clicked;

        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The first load happens after the window's content has rendered, not in the
            // constructor.
            Invalidate();
        }


        public void Run_Click(object sender, RoutedEventArgs e)
        {
            running = true;

            mw.commands.Run();
        }

        public void Stop_Click(object sender, RoutedEventArgs e)
        {
            mw.commands.Stop();
        }

        public void GTKWave_Click(object sender, RoutedEventArgs e)
        {
            if (historyUC.historyComboBox.SelectedItem == null)
            {
                return;
            }
            String dirName = historyUC.historyComboBox.SelectedItem.ToString();

            
          String basePath = mw.configStore.logging.OutputDir;
            mw.configStore.gtkWaveConfig.decoder = definedDecoder;
            // Builds the result directory from the configured logging output directory, not from
            // outputdirName.
            mw.configStore.gtkWaveConfig.resultDir = basePath + @"\" + dirName;
            // A run with no samples passes "-" for both ends of the range; otherwise the range is
            // 1 to NrOfSamples.
            if (statusInfo.NrOfSamples == 0)
            {
                mw.configStore.gtkWaveConfig.minSample = "-";
                mw.configStore.gtkWaveConfig.maxSample = "-";
            }
            else
            {
                mw.configStore.gtkWaveConfig.minSample = "1";
                mw.configStore.gtkWaveConfig.maxSample = statusInfo.NrOfSamples.ToString();
            }

            mw.commands.GTKWave();
        }

        public void ExportAsCsv_Click(object sender, RoutedEventArgs e)
        {
            VistaSaveFileDialog dialog = new VistaSaveFileDialog();
            dialog.Filter = "Comma Separated Value Files (*.csv)|*.csv|All Files (*.*)|*.*";
            dialog.FileName = csvFileName;
            dialog.DefaultExt = ".csv";

            if (dialog.ShowDialog().Value)
            {
                csvFileName = dialog.FileName;

                I2CExportAsCsvFile export = new I2CExportAsCsvFile();
                // Exports from transferFile and dataFile as the last Invalidate set them.
                export.Go(transferFile, dataFile, csvFileName);
            }
        }


        // Public methods from GUI

        public void historyComboBox_SelectionChanged(Object sender, RoutedEventArgs e)
        {
            Invalidate();
        }

        public void historyComboBox_SelectLast(Object sender, RoutedEventArgs e)
        {
            // Acts only when this window started the run: it refreshes the history, selects the
            // newest run and reloads the view.
            if (running)
            {
                historyUC.Refresh();
                historyUC.historyComboBox.SelectedIndex = historyUC.historyComboBox.Items.Count - 1;
                Invalidate();
                running = false;
            }
        }

        public void historyComboBox_Populate(Object sender, RoutedEventArgs e)
        {
            // Keeps the user's run selected across a refresh: if that run is still listed it is
            // selected again, otherwise the last run is. For example, with runs r1 and r2 and r1
            // selected, a refresh that gives r2 and r3 selects r3. If nothing was selected
            // beforehand, the selection is left as Refresh sets it.
            String selected = (String)historyUC.historyComboBox.SelectedItem;

            historyUC.Refresh();

            if (selected != null)
            {
                bool found = false;

                for (int i = 0; i < historyUC.HistoryList.Count; i++)
                {
                    if (historyUC.HistoryList[i] == selected)
                    {
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    historyUC.historyComboBox.SelectedItem = selected;
                }
                else
                {
                    historyUC.historyComboBox.SelectedIndex = historyUC.historyComboBox.Items.Count - 1;
                }
            }
        }

        public void CloseWindow(Object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // New delegates for the same instance methods compare equal to the ones added in the
            // constructor, so these calls remove the handlers registered there.
            historyUC.historyComboBox.RemoveHandler(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, new RoutedEventHandler(historyComboBox_SelectionChanged));
            mw.RemoveHandler(MainWnd.DeviceIdleEvent, new RoutedEventHandler(historyComboBox_SelectLast));
            mw.RemoveHandler(MainWnd.NewProjectEvent, new RoutedEventHandler(CloseWindow));
            mw.RunHistory.RemoveHandler(RunHistoryUC.PopulatedEvent, new RoutedEventHandler(historyComboBox_Populate));

        }

    }
}
