/*
 * Dialog for editing an I2C decoder's name and its SCL and SDA probe numbers. SetDecoder copies
 * the given decoder into a private working copy and fills the text boxes. The Done button
 * validates the entries, stores them in the copy and sets the done flag before closing. After the
 * window closes, the caller checks Done() and, if it is true, copies the result out with
 * GetDecoder; Cancel closes with the flag still false.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LogStormStudio.Decoders.Wnd.I2C
{
    /// <summary>
    /// Interaction logic for DecoderI2CCfgWnd.xaml
    /// </summary>
    public partial class DecoderI2CCfgWnd : Window
    {
        private MainWnd mw;

        private Window parentWnd;

        private DefinedDecoderI2C _decoder = new DefinedDecoderI2C();
        private uint nrOfProbes;

        private bool done = false;

        public DecoderI2CCfgWnd(Window parentWnd)
        {
            InitializeComponent();
            this.parentWnd = parentWnd;
            mw = (MainWnd)Application.Current.MainWindow;
        }

        /// <summary>
        /// The position is set after content rendering, because the window's ActualWidth and
        /// ActualHeight are 0 before layout.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            SetPosition();
        }

        private void SetPosition()
        {
            if (parentWnd != null)
            {
                // Centers over the parent: a 400-wide parent at Left 100 and a 200-wide dialog
                // give Left 100 + (400-200)/2 = 200.
                this.Left = parentWnd.Left + (parentWnd.ActualWidth - this.ActualWidth) / 2;
                this.Top = parentWnd.Top + (parentWnd.ActualHeight - this.ActualHeight) / 2;
            }
        }

        public void SetDecoder(DefinedDecoderI2C decoder)
        {
            // Working on a copy means edits made before Cancel never reach the caller's decoder.
            _decoder.Copy(decoder);

            nameTextBox.Text = _decoder.Name;
            sclTextBox.Text = _decoder.ProbeNrSCL.ToString();
            sdaTextBox.Text = _decoder.ProbeNrSDA.ToString();
        }

        public int GetDecoder(ref DefinedDecoderI2C decoder)
        {
            decoder.Copy(_decoder);
            return 0;
        }

        public void SetNrOfProbes(uint nrOfProbes)
        {
            this.nrOfProbes = nrOfProbes;
        }

        public int UpdateProbeNr()
        {
            try
            {
                // Convert.ToUInt32 throws on empty, non-numeric, negative or too-large text, which
                // is reported as a range error; SCL may already be stored in the copy when only
                // SDA fails.
                _decoder.ProbeNrSCL = Convert.ToUInt32(sclTextBox.Text);
                _decoder.ProbeNrSDA = Convert.ToUInt32(sdaTextBox.Text);
            }
            catch (Exception)
            {
                RangeErrorMessage();
                return -1;
            }
            // Both probe numbers must lie within firstProbe..lastProbe, inclusive.
            if (_decoder.ProbeNrSCL < mw.configStore.firstProbe || _decoder.ProbeNrSCL > mw.configStore.lastProbe ||
                _decoder.ProbeNrSDA < mw.configStore.firstProbe || _decoder.ProbeNrSDA > mw.configStore.lastProbe)
            {
                RangeErrorMessage();
                return -1;
            }

            return 0;
        }

        public void RangeErrorMessage()
        {
            string text = "The probe number must be at least ";
            text += mw.configStore.firstProbe;
            text += " and maximum ";
            text += mw.configStore.lastProbe;
            text += ".";

            MessageBox.Show(text, "Probe Number Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public bool Done()
        {
            return done;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void doneButton_Click(object sender, RoutedEventArgs e)
        {
            if (UpdateProbeNr() != 0)
                return;

            // The name is checked only after the probe numbers pass, and it is stored only once
            // both checks succeed.
            if (nameTextBox.Text == "")
            {
                MessageBox.Show("Please enter a decoder name.", "", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            _decoder.Name = nameTextBox.Text;

            done = true;
            this.Close();
        }
    }
}
