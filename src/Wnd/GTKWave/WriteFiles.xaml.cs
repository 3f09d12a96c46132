/*
 * Shows a modal progress window while a BackgroundWorker writes the GTKWave files and then starts
 * the viewer. Go hooks DoWork and RunWorkerCompleted, starts the worker and blocks in ShowDialog.
 * The worker writes a VCD file over the chosen sample range, then a save file with groups and
 * decoder. It then switches the window to an indeterminate "Starting GTKWave" state and launches
 * the viewer. When the worker finishes, the completion handler closes the window, which lets Go
 * return the VCD writer's result. The Cancel button sets a shared flag and forwards the cancel to
 * whichever stage the progress bar shows as running.
 */
using System;
using System.Windows;
using System.ComponentModel;
using LogStormStudio.Ctrl.Configuration;
using LogStormStudio.Ctrl.OutputFiles;
using LogStormStudio.Ctrl.Report;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LogStormStudio.Wnd.GTKWave
{
    public partial class WriteFiles : Window
    {
        private MainWnd mainWnd;
        private FileCacheSample fileCacheSample;
        private WriteVcdFile writeVcdFile;
        private WriteSavFile writeSavFile;
        private int result;
        private BackgroundWorker worker;
        private StartGTKWave startGTKWave;
        private bool cancel = false;

        public WriteFiles()
        {
            InitializeComponent();
            this.mainWnd = (MainWnd)Application.Current.MainWindow;
            this.fileCacheSample = ((MainWnd)Application.Current.MainWindow).mainCtrl.fileCacheSample;

        }


        //------------------------------------

        private void SetPosition()
        {

            // A maximized window's Left and Top are not its on-screen position, so the dialog is
            // centred on the main window's size measured from the origin instead.
            if (this.mainWnd.WindowState == WindowState.Maximized)
            {
                this.Left = (this.mainWnd.ActualWidth - this.ActualWidth) / 2;
                this.Top = (this.mainWnd.ActualHeight - this.ActualHeight) / 2;
            }
            else
            {
                this.Left = this.mainWnd.Left + ((this.mainWnd.ActualWidth - this.ActualWidth) / 2);
                this.Top = this.mainWnd.Top + ((this.mainWnd.ActualHeight - this.ActualHeight) / 2);
            }
        }

        //------------------------------------
        
        public int Go()
        {
            result = 0;
            this.worker = new BackgroundWorker();
            // This body runs on a worker thread, so every change to window controls goes through
            // the dispatcher.
            this.worker.DoWork += delegate(object s, DoWorkEventArgs args)
            {

                // Invoke waits for the UI thread, so the labels and bar range are set before any
                // writing starts.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate()
                {
                    this.firstSampleLabel.Content = this.mainWnd.mainCtrl.gTKWave.FirstSample;
                    this.lastSampleLabel.Content = this.mainWnd.mainCtrl.gTKWave.LastSample;
                    this.progressBar.Minimum = 0;
                    this.progressBar.Maximum = 100;

                }));



                //---------------------------------------------------

                this.writeVcdFile = new WriteVcdFile(this.mainWnd);
                this.writeVcdFile.SetTime(this.mainWnd.configStore.logging.ClockDivision * 10);
                this.writeVcdFile.SetDecoder(this.mainWnd.configStore.gtkWaveConfig.decoder);
                this.writeVcdFile.SetDatFileDir(this.mainWnd.configStore.gtkWaveConfig.resultDir);
                this.writeVcdFile.SetDatFileName(this.mainWnd.registry.ProjectName);
                // Converts the split setting to a sample count, where only the factor matching the
                // unit differs from 1. For example, SplitSize 5 with unit Ms gives 5 * 1 * 1000000
                // * 1 = 5000000. The cast to ulong makes the product 64-bit.
                this.writeVcdFile.SetSamplesPerDataFile(
                    (ulong)this.mainWnd.configStore.logging.SplitSize *
                    (this.mainWnd.configStore.logging.SplitSizeUnit == Logging.SPLIT_SIZE_UNIT_KSAMPLES ? 1000U : 1) *
                    (this.mainWnd.configStore.logging.SplitSizeUnit == Logging.SPLIT_SIZE_UNIT_MSAMPLES ? 1000000U : 1) *
                    (this.mainWnd.configStore.logging.SplitSizeUnit == Logging.SPLIT_SIZE_UNIT_GSAMPLES ? 1000000000U : 1)
                    );
                this.writeVcdFile.SetScope("my_scope");
                this.writeVcdFile.SetRange(
                    this.mainWnd.mainCtrl.gTKWave.FirstSample,
                    this.mainWnd.mainCtrl.gTKWave.LastSample);
                this.writeVcdFile.SaveRawSamples(this.mainWnd.configStore.gtkWaveConfig.displayRawSamples);
                this.writeVcdFile.SaveSampleNumbers(this.mainWnd.configStore.gtkWaveConfig.displaySampleNumbers);
                this.writeVcdFile.SetProgressBar(ref this.progressBar);

                // A nonzero code stops here: no save file is written and GTKWave is not started.
                // The code reaches Go's return value through the result field.
                if ((this.result = this.writeVcdFile.WriteFile()) != 0)
                {
                    args.Result = this.result;
                    return;
                }
                
                //---------------------------------------------------
                
                this.writeSavFile = new WriteSavFile(this.mainWnd);
                this.writeSavFile.SetScope("my_scope");
                this.writeSavFile.SaveRawSamples(this.mainWnd.configStore.gtkWaveConfig.displayRawSamples);
                this.writeSavFile.SaveSampleNumbers(this.mainWnd.configStore.gtkWaveConfig.displaySampleNumbers);
                this.writeSavFile.SetGroups(this.mainWnd.configStore.gtkWaveConfig.groupList);
                if (this.mainWnd.configStore.gtkWaveConfig.decoder != null)
                {
                    this.writeSavFile.SetDecoder(this.mainWnd.configStore.gtkWaveConfig.decoder);
                }
                // Go's result comes from the VCD step only; this call's outcome does not change
                // it.
                this.writeSavFile.WriteFile();

                //---------------------------------------------------
                
                if (!this.cancel)
                {
                    this.MakeGTKWaveStartGUI();
                    this.startGTKWave = new StartGTKWave();
                    this.startGTKWave.Go(this.mainWnd, "tmp");
                    // A Cancel clicked before the viewer had started found nothing to stop.
                    if (this.cancel)
                    {
                        this.startGTKWave.Cancel();
                    }
                }
                

            };
            
            this.worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs args)
            {
                // Closing ends ShowDialog in Go, which then returns result.
                this.Close();
            };
            
            this.worker.RunWorkerAsync();
            // ShowDialog blocks Go until the worker's completion handler closes the window.
            this.ShowDialog();

            return this.result;

        }

        //------------------------------------

        private void MakeGTKWaveStartGUI()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
            delegate()
            {
                this.firstSampleLabel.Visibility = Visibility.Hidden;
                this.lastSampleLabel.Visibility = Visibility.Hidden;
                this.progressBar.IsIndeterminate = true;
                this.Title = "Starting GTKWave...";

            }));

        }

        //------------------------------------

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Positioning waits for rendering because ActualWidth and ActualHeight are only valid
            // after layout.
            this.SetPosition();
        }

        //------------------------------------

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before forwarding the cancel, so the worker's own checks still see
            // it even if the forwarded call throws.
            this.cancel = true;
            try
            {
                // The indeterminate bar, set by MakeGTKWaveStartGUI, marks the viewer-start stage;
                // otherwise the VCD writer is treated as running. A call on an object that does
                // not exist yet throws and is swallowed below, leaving only the flag to act.
                if (this.progressBar.IsIndeterminate)
                {
                    this.startGTKWave.Cancel();
                }
                else
                {
                    this.writeVcdFile.Cancel();
                }
            }
            catch (System.Exception)
            {

            }
        }

    }
}
