using System;
using System.ComponentModel;
using System.Windows;
using LogStormStudio.Ctrl.OutputFiles;
using LogStormStudio.Decoders.I2C;
using LogStormStudio.Decoders.Wnd.I2C;

namespace LogStormStudio.Wnd.I2C
{
    /// <summary>
    /// Runs an I2C decode of a run's samples in the background while showing its progress.
    /// </summary>
    public partial class I2CProgressWnd : Window
    {
        private MainWnd mainWnd;
        private BackgroundWorker worker;
        private I2CDecoder decoder;

        public I2CProgressWnd()
        {
            InitializeComponent();
            this.mainWnd = (MainWnd)Application.Current.MainWindow;
        }

        private void SetPosition()
        {
            // While maximized, the main window's Left and Top hold its restore position, so
            // centring uses only its size from the screen origin.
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

        /// <summary>
        /// Decodes samples 0 to NrOfSamples - 1 into the run folder: runDir itself when outputDir
        /// is "", else outputDir\runDir. Returns when the decode has ended.
        /// </summary>
        public void Go(DefinedDecoderI2C dec, string projectName, string outputDir, string runDir, StatusInfo statusInfo)
        {
            this.decoderLabel.Content = dec.Name;
            this.decoder = new I2CDecoder(dec.Name, projectName);
            this.decoder.SetResultDir(outputDir == "" ? runDir : outputDir + "\\" + runDir);
            this.decoder.SetProgressBar(ref this.progressBar);

            this.worker = new BackgroundWorker();
            this.worker.DoWork += delegate(object s, DoWorkEventArgs args)
            {
                // The decoder updates the bar through the Dispatcher, which runs in the dialog's
                // message loop.
                this.decoder.Run(dec.ProbeNrSCL, dec.ProbeNrSDA, 0, statusInfo.NrOfSamples - 1);
            };

            // Closing ends ShowDialog, so Go returns only after the work is done.
            this.worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs args)
            {
                this.Close();
            };

            this.worker.RunWorkerAsync();
            this.ShowDialog();
        }

        public bool IsBusy()
        {
            return this.worker != null && this.worker.IsBusy;
        }

        public bool IsCancelled()
        {
            return this.decoder.IsCancelled();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            this.SetPosition();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.decoder.Cancel();
        }

        /// <summary>
        /// Closing the window during a decode cancels it as the Cancel button does; the window
        /// stays open until RunWorkerCompleted closes it.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (this.IsBusy())
            {
                this.decoder.Cancel();
                e.Cancel = true;
            }
        }
    }
}
