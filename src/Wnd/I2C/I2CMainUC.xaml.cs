/*
 * A WPF user control that shows the I2C decoder results for one run directory. Invalidate reads
 * the run's status file into statusInfo and re-runs the decoder when it was modified or its output
 * files are incomplete. It then opens the first output's transfer and data files through a cache,
 * builds the list display, and binds the detail and data views to the selected transfer.
 * SetRunDirName and SetProjectName must be called before Invalidate, because every path is built
 * from runDir and projectName. The buttons open waveforms, edit and re-decode, export to CSV, or
 * force a fresh decode.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Specialized;
using LogStormStudio.Decoders;
using LogStormStudio.Decoders.Wnd.I2C;
using LogStormStudio.Uc.Output;
using LogStormStudio.Wnd.OokiiDialogs;
using LogStormStudio.Decoders.I2C;
using LogStormStudio.Ctrl.OutputFiles;
using AvalonDock;

namespace LogStormStudio.Wnd.I2C
{
    public partial class I2CMainUC : UserControl
    {
        /// <summary>
        /// Filled from the run's .sts file by Invalidate. NrOutputFiles bounds the bin-file loops,
        /// and NrOfSamples gives the waveform range.
        /// </summary>
        private StatusInfo statusInfo = new StatusInfo();
        private MainWnd mw;
        private I2CDisplayControl i2cDisplayControl;
        private I2CFileCache i2cFileCache;
        private OutputUC outputUC = MainWnd.Output;
        private DefinedDecoderI2C definedDecoder;
        /// <summary>
        /// Set while Invalidate runs, so a nested call returns at once. It is cleared on every exit
        /// path.
        /// </summary>
        private bool invalidating;
        private string runDir = "";
        private string projectName = "";
        private string transferFile = "";
        private string dataFile = "";
        /// <summary>
        /// Remembers the last chosen CSV path so the save dialog opens with it prefilled.
        /// </summary>
        private string csvFileName = "";



        public I2CMainUC(ref DefinedDecoderI2C definedDecoder)
        {
            // Watches the transfer list's items so the first transfer is selected automatically
            // once rows appear.
            InitializeComponent();
            mw = (MainWnd)App.Current.MainWindow;
            this.definedDecoder = definedDecoder;
            selectedDecoderTextBox.Text = definedDecoder.Name;
            ((INotifyCollectionChanged)I2CTransfersListView.listView.Items).CollectionChanged += listView_CollectionChanged;
        }



        public void SetRunDirName(string dirName)
        {
            runDir = dirName;
            // Shows only the part after the last backslash; for example, "C:\runs\run7" displays
            // "run7". Invalidate's progress message reuses this text.
            int ix = runDir.LastIndexOf("\\");
            if (ix != -1)
            {
                historyItemTextBox.Text = runDir.Substring(ix + 1);
            }
            else historyItemTextBox.Text = dirName;
        }



        public void SetProjectName(string name)
        {
            projectName = name;
        }



        /// <summary>
        /// For each output number from 1 to NrOutputFiles, this deletes
        /// "&lt;project&gt;_&lt;n&gt;_&lt;decoder&gt;_i2ct.bin" and "_i2cd.bin" if the directory
        /// listing contains them. Matching is by exact string, so the built names must match the
        /// form GetFiles returns for runDir. The first failed delete shows a message box, returns
        /// that file's error code, and leaves the remaining files in place. It returns 0 when
        /// nothing fails, including when NrOutputFiles is 0.
        /// </summary>
        private int DeleteBinFiles(string runDir)
        {
            string[] files = System.IO.Directory.GetFiles(runDir);
            string name = definedDecoder.Name;
            for (UInt64 out_nr = 1; out_nr <= statusInfo.NrOutputFiles; out_nr++)
            {
                string transferName = runDir + "\\" + projectName + "_" + out_nr + "_" + name + "_i2ct.bin";
                if (files.Contains(transferName))
                {
                    try { System.IO.File.Delete(transferName); }
                    catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); return ReturnCodes.FILE_I2C_TRANSFER_DELETE_ERROR; }
                }
                string dataName = runDir + "\\" + projectName + "_" + out_nr + "_" + name + "_i2cd.bin";
                if (files.Contains(dataName))
                {
                    try { System.IO.File.Delete(dataName); }
                    catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); return ReturnCodes.FILE_I2C_DATA_DELETE_ERROR; }
                }
            }
            return 0;
        }



        /// <summary>
        /// Returns false as soon as any one output number has both files, and true only when none
        /// has a complete pair. For example, with NrOutputFiles 3 and only output 2 complete, the
        /// result is false. With NrOutputFiles 0 the result is true.
        /// </summary>
        private bool MissingBinFiles()
        {
            string[] files = System.IO.Directory.GetFiles(runDir);
            string name = definedDecoder.Name;
            for (UInt64 out_nr = 1; out_nr <= statusInfo.NrOutputFiles; out_nr++)
            {
                string transferName = runDir + "\\" + projectName + "_" + out_nr + "_" + name + "_i2ct.bin";
                string dataName = runDir + "\\" + projectName + "_" + out_nr + "_" + name + "_i2cd.bin";
                if (files.Contains(transferName) && files.Contains(dataName))
                {
                    return false;
                }
            }
            return true;
        }



        /// <summary>
        /// Starts the progress window and then polls it every 10 ms on the calling thread until it
        /// is no longer busy. It returns -1 if the user cancelled and 0 otherwise.
        /// </summary>
        private int Decode(string runDir)
        {
            int result = 0;
            I2CProgressWnd wnd = new I2CProgressWnd();
            wnd.Go(definedDecoder, projectName, "", runDir, statusInfo);
            while (wnd.IsBusy()) { System.Threading.Thread.Sleep(10); }
            if (wnd.IsCancelled()) result = -1;
            return result;
        }



        /// <summary>
        /// Only output number 1 is displayed and exported.
        /// </summary>
        private void MakeFileNames()
        {
            UInt64 out_nr = 1;
            string name = definedDecoder.Name;
            transferFile = runDir + "\\" + projectName + "_" + out_nr + "_" + name + "_i2ct.bin";
            dataFile = runDir + "\\" + projectName + "_" + out_nr + "_" + name + "_i2cd.bin";
        }



        public void Invalidate()
        {
            if (invalidating) return;

            invalidating = true;

            ReadStatusFile rsf = new ReadStatusFile();
            // The status must be read first, because MissingBinFiles and DeleteBinFiles loop over
            // its NrOutputFiles.
            rsf.ReadFile(runDir + "\\" + projectName + ".sts", ref statusInfo);

            string str = "Running I2C decoder \"" + definedDecoder.Name + "\" on \"" + historyItemTextBox.Text + "\"...";
            // Written without a newline; "failed!", "cancelled." or "done." completes the line.
            outputUC.Write(str);

            if ((definedDecoder.Modified) || MissingBinFiles())
            {
                // Old outputs are removed before decoding, so stale files cannot survive beside
                // new ones.
                if (DeleteBinFiles(runDir) != 0)
                {
                    invalidating = false;
                    outputUC.Write("failed!\n");
                    return;
                }
                else if (Decode(runDir) != 0)
                {
                    // A cancelled run may leave partial files. Deleting them makes the next
                    // Invalidate find them missing and decode again.
                    DeleteBinFiles(runDir);
                    invalidating = false;
                    outputUC.Write("cancelled.\n");
                    return;
                }
            }

            outputUC.Write("done.\n");

            MakeFileNames();

            // A new cache and display controller replace the previous ones on every successful
            // pass.
            i2cFileCache = new I2CFileCache();
            i2cFileCache.SetFiles(ref transferFile, ref dataFile);

            i2cDisplayControl = new I2CDisplayControl(ref I2CTransfersListView, ref i2cFileCache);

            // Both views take the list's selected transfer as their DataContext, so they follow
            // the selection.
            Binding binding = new Binding();
            binding.Source = I2CTransfersListView.listView;
            binding.Path = new PropertyPath("SelectedItem");

            I2CDetailsUC.SetBinding(FrameworkElement.DataContextProperty, binding);
            I2CDataView.SetBinding(FrameworkElement.DataContextProperty, binding);

            invalidating = false;
        }



        private void listView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Selects the first row only when there are items and nothing is selected yet.
            if ((I2CTransfersListView.listView.Items.Count > 0) && (I2CTransfersListView.listView.SelectedIndex == -1))
            {
                I2CTransfersListView.listView.SelectedIndex = 0;
            }
        }



        private void openWavesButton_Click(object sender, RoutedEventArgs e)
        {
            mw.configStore.gtkWaveConfig.decoder = definedDecoder;
            mw.configStore.gtkWaveConfig.resultDir = runDir;

            // With no samples, the range is "-" to "-". Otherwise it is "1" to NrOfSamples; for
            // example, 5000 samples gives "1".."5000".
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



        private void editDecoderButton_Click(object sender, RoutedEventArgs e)
        {
            DecoderI2CCfgWnd wnd = new DecoderI2CCfgWnd(null);
            wnd.SetNrOfProbes(mw.configStore.nrOfProbes);
            wnd.SetDecoder(definedDecoder);
            wnd.ShowDialog();
            if (wnd.Done())
            {
                string oldName = definedDecoder.Name;
                DefinedDecoderI2C newDecoder = new DefinedDecoderI2C();
                // Changes are applied only when the dialog finished, GetDecoder returned 0 and the
                // new settings differ. Copy updates the existing definedDecoder object in place.
                // Other windows are then marked out of date by the old name, and renamed if the
                // name changed.
                if ((wnd.GetDecoder(ref newDecoder) == 0) && (!definedDecoder.IsSame(newDecoder)))
                {
                    definedDecoder.Copy(newDecoder);
                    Invalidate();
                    mw.decoderWndMgmt.OutOfDateWndsUsing(oldName);
                    outOfDateGrid.Visibility = Visibility.Hidden;
                    if (oldName != definedDecoder.Name)
                    {
                        mw.decoderWndMgmt.RenameWndDecoder(oldName, definedDecoder.Name);
                    }
                }
            }
        }



        private void exportAsCsvButton_Click(object sender, RoutedEventArgs e)
        {
            VistaSaveFileDialog dlg = new VistaSaveFileDialog();
            dlg.Filter = "Comma Separated Value Files (*.csv)|*.csv|All Files (*.*)|*.*";
            dlg.FileName = csvFileName;
            dlg.DefaultExt = ".csv";
            if (dlg.ShowDialog(null).Value)
            {
                csvFileName = dlg.FileName;
                I2CExportAsCsvFile csv = new I2CExportAsCsvFile();
                // Exports the files chosen by the last Invalidate.
                csv.Go(transferFile, dataFile, csvFileName);
            }
        }



        private void refreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Removing the bin files first makes MissingBinFiles report true, so Invalidate
            // decodes again.
            DeleteBinFiles(runDir);
            Invalidate();
            outOfDateGrid.Visibility = Visibility.Hidden;
        }
    }

}
