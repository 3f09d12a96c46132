/*
 * Lets the user edit an SPI decoder definition in a window. SetDecoder copies a given decoder into
 * a private working copy and into per-setting fields, and UpdateFields writes those fields into
 * the controls. The Done button runs CheckFields, which parses and validates each control back
 * into the fields, then writes the fields into the working copy and closes the window. The caller
 * reads the result with GetDecoder and checks Done() to learn whether the user confirmed. Probe
 * numbers are checked against the first and last probe held in the main window's config store.
 * SetDecoder must be called before UpdateFields or CheckFields, because only it creates the two
 * probe lists they use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace LogStormStudio.Decoders.Wnd.SPI
{
    /// <summary>
    /// Interaction logic for DecoderSpiCfgWnd.xaml
    /// </summary>
    public partial class DecoderSpiCfgWnd : Window
    {
        /// <summary>
        /// The application's main window, cast once at construction. Its configStore supplies the
        /// first and last valid probe numbers used by ValidRange and ProbeRangeErrorMessage.
        /// </summary>
        MainWnd mw;
        /// <summary>
        /// Window this dialog is centered over. When it is null, SetPosition leaves the position
        /// alone.
        /// </summary>
        private Window parentWnd;
        /// <summary>
        /// Working copy of the decoder being edited. SetDecoder fills it, doneButton_Click writes
        /// the validated settings into it, and GetDecoder copies it out, so the caller's object
        /// changes only through GetDecoder.
        /// </summary>
        private DefinedDecoderSPI _decoder = new DefinedDecoderSPI();

         // Initial values; will not be changed unless user changes
        private uint nrOfProbes;
        /// <summary>
        /// Set only when the Done button passes validation. Cancel, or closing the window any other
        /// way, leaves it false, and the caller reads it through Done().
        /// </summary>
        private bool done;
        
        /// <summary>
        /// These per-setting fields sit between the working copy and the controls: SetDecoder loads
        /// them, UpdateFields shows them, and CheckFields overwrites them from the controls.
        /// </summary>
        private uint clockProbeNr;
        private DefinedDecoderSPI.ClockEdges clockSamplingEdge;

        /// <summary>
        /// Null until SetDecoder runs. UpdateFields and CheckFields dereference this list and
        /// slaveSelectProbeNrs.
        /// </summary>
        private List<uint> serialLinesProbeNrs;
        private DefinedDecoderSPI.DecodingOrders decodingOrder;

        /// <summary>
        /// SetDecoder leaves at most one of slaveSelectEnable, idleTimeEnable and frameSizeEnable
        /// true. CheckFields later reads all three from check boxes that the click handlers keep
        /// exclusive.
        /// </summary>
        private bool slaveSelectEnable;
        private List<uint> slaveSelectProbeNrs;
        private DefinedDecoderSPI.Polarity slaveSelectPolarity;

        private bool idleTimeEnable;
        private uint idleTimeValue;
        private DefinedDecoderSPI.IdleTimeTypes idleTimeType;

        private bool frameSizeEnable;
        private uint frameSizeValue;

        public DecoderSpiCfgWnd(Window parentWnd)
        {
            InitializeComponent();

            this.parentWnd = parentWnd;
            // The cast assumes the application's main window is a MainWnd and throws otherwise.
            mw = (MainWnd)Application.Current.MainWindow;
        }

        /// <summary>
        /// ContentRendered fires after layout, so ActualWidth and ActualHeight hold real sizes
        /// here. Before layout they are zero, and centering on them would misplace the window.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // position once the actual size is known
            SetPosition();
        }

        void SetPosition()
        {
            if (parentWnd != null)
            {
                // Centers over the parent. For a parent with Left 100 and width 800, and this
                // window 400 wide, Left becomes 100 + (800 - 400) / 2 = 300. A window wider than
                // its parent gets a Left smaller than the parent's.
                Left = parentWnd.Left + (parentWnd.ActualWidth - this.ActualWidth) / 2;
                Top = parentWnd.Top + (parentWnd.ActualHeight - this.ActualHeight) / 2;
            }
        }

        public void SetDecoder(DefinedDecoderSPI decoder)
        {
            // Copies into the working copy instead of keeping the reference, so edits made here do
            // not reach the caller's decoder until GetDecoder.
            _decoder.Copy(decoder);

            nameTextBox.Text = _decoder.Name;

            clockProbeNr = _decoder.ProbeNrClock;
            clockSamplingEdge = _decoder.ClockSamplingEdge;

            // GetRange over the whole list returns a new list, so clearing and refilling it in
            // CheckFields leaves the working copy's list untouched.
            serialLinesProbeNrs = _decoder.SerialLines.GetRange(0, _decoder.SerialLines.Count());
            decodingOrder = _decoder.DecodingOrder;

            // The three enable flags are resolved in the order slave select, idle time, frame
            // size, and each later true value clears the others. If the source has slave select
            // and idle time both on, only idle time stays on; frame size outranks both.
            slaveSelectEnable = _decoder.SlaveSelectEnable;
            if (slaveSelectEnable)
            {
                idleTimeEnable = false;
                frameSizeEnable = false;
            }
            slaveSelectProbeNrs = _decoder.SlaveSelectLines.GetRange(0, _decoder.SlaveSelectLines.Count());
            slaveSelectPolarity = _decoder.SlaveSelectPolarity;

            idleTimeEnable = _decoder.IdleTimeEnable;
            if (idleTimeEnable)
            {
                slaveSelectEnable = false;
                frameSizeEnable = false;
            }
            idleTimeValue = _decoder.IdleTimeValue;
            idleTimeType = _decoder.IdleTimeType;

            frameSizeEnable = _decoder.FrameSizeEnable;
            if (frameSizeEnable)
            {
                slaveSelectEnable = false;
                idleTimeEnable = false;
            }
            frameSizeValue = _decoder.FrameSizeValue;

            UpdateFields();
        }

        /// <summary>
        /// Always returns 0. The copy reflects the dialog's edits only if Done was pressed and
        /// validation passed; otherwise it holds what SetDecoder loaded.
        /// </summary>
        public int GetDecoder(ref DefinedDecoderSPI decoder)
        {
            decoder.Copy(_decoder);
            UpdateFields();
            return 0;
        }

        public void SetNrOfProbes(uint nrOfProbes)
        {
            this.nrOfProbes = nrOfProbes;
        }

        /// <summary>
        /// Writes every field into its control. An enum value other than the two handled in a
        /// switch leaves that combo box's selection as it was.
        /// </summary>
        public void UpdateFields()
        {
            // Fill in ComboBoxes
            clockNrTextBox.Text = clockProbeNr.ToString();

            switch (clockSamplingEdge)
            {
                case DefinedDecoderSPI.ClockEdges.Rising:
                    clockEdgeComboBox.SelectedIndex = 0;
                    break;
                case DefinedDecoderSPI.ClockEdges.Falling:
                    clockEdgeComboBox.SelectedIndex = 1;
                    break;
            }

            serialNrSelectTextBox.Text = "";
            // Joins the probe numbers with ", ", so the list 3, 5, 7 shows as "3, 5, 7". The
            // comma-and-space split in CheckFields reads that text back as the same list.
            for (int i = 0; i < serialLinesProbeNrs.Count; i++)
            {
                serialNrSelectTextBox.Text += serialLinesProbeNrs[i].ToString();

                if (i != serialLinesProbeNrs.Count - 1)
                {
                    serialNrSelectTextBox.Text += ", ";
                }
            }

            switch (decodingOrder)
            {
                case DefinedDecoderSPI.DecodingOrders.MSBitFirst:
                    decodingOrderComboBox.SelectedIndex = 0;
                    break;
                case DefinedDecoderSPI.DecodingOrders.LSBitFirst:
                    decodingOrderComboBox.SelectedIndex = 1;
                    break;
            }

            slaveSelectCheckBox.IsChecked = slaveSelectEnable;

            slaveNrSelectTextBox.Text = "";
            for (int i = 0; i < slaveSelectProbeNrs.Count; i++)
            {
                slaveNrSelectTextBox.Text += slaveSelectProbeNrs[i].ToString();

                if (i != slaveSelectProbeNrs.Count - 1)
                {
                    slaveNrSelectTextBox.Text += ", ";
                }
            }

            switch (slaveSelectPolarity)
            {
                case DefinedDecoderSPI.Polarity.ActiveHigh:
                    slaveSelectPolarityComboBox.SelectedIndex = 0;
                    break;
                case DefinedDecoderSPI.Polarity.ActiveLow:
                    slaveSelectPolarityComboBox.SelectedIndex = 1;
                    break;
            }

            idleTimeCheckBox.IsChecked = idleTimeEnable;

            idleTextBox.Text = idleTimeValue.ToString();

            switch (idleTimeType)
            {
                case DefinedDecoderSPI.IdleTimeTypes.Samples:
                    idleTimeTypeComboBox.SelectedIndex = 0;
                    break;
                case DefinedDecoderSPI.IdleTimeTypes.TimeInNs:
                    idleTimeTypeComboBox.SelectedIndex = 1;
                    break;
            }

            frameSizeCheckBox.IsChecked = frameSizeEnable;

            frameSizeTextBox.Text = frameSizeValue.ToString();
        }

        /// <summary>
        /// Returns 0 when every control parses and is in range, or -1 after showing one error box
        /// for the first bad field. Fields are updated as they pass, so a failure partway through
        /// leaves the earlier fields holding new values and the later ones holding old values.
        /// </summary>
        private int CheckFields()
        {
            try
            {
                // For a single-probe field, ValidCharacters returns -3 for empty text, -2 for more
                // than one entry and -1 for an entry with no digit. Text that passes but is still
                // not a plain unsigned number, or that exceeds uint, makes Convert.ToUInt32 throw,
                // and the catch reports it as a probe range error.
                switch (ValidCharacters(clockNrTextBox.Text, false))
                {
                    case -3:
                        EmptyProbesErrorMessage(clockProbeNumberLabel.Content.ToString());
                        return -1;
                    case -2:
                        TooManyProbesErrorMessage(clockProbeNumberLabel.Content.ToString());
                        return -1;
                    case -1:
                        CharactersErrorMessage(clockProbeNumberLabel.Content.ToString(), false);
                        return -1;
                    default:
                        clockProbeNr = Convert.ToUInt32(clockNrTextBox.Text);
                        break;
                }
            }
            catch (Exception)
            {
                ProbeRangeErrorMessage(clockProbeNumberLabel.Content.ToString());
                return -1;
            }
            // The probe must lie between firstProbe and lastProbe inclusive. With 0 and 15 there,
            // 15 passes and 16 fails.
            if (!ValidRange(clockProbeNr))
            {
                ProbeRangeErrorMessage(clockProbeNumberLabel.Content.ToString());
                return -1;
            }

            // A SelectedIndex of -1, meaning nothing is chosen, matches no case and keeps the
            // previous value. The same holds for the other combo box switches below.
            switch (clockEdgeComboBox.SelectedIndex)
            {
                case 0: clockSamplingEdge = DefinedDecoderSPI.ClockEdges.Rising;
                    break;
                case 1: clockSamplingEdge = DefinedDecoderSPI.ClockEdges.Falling;
                    break;
            }

            try
            {
                // Comma lists are allowed here, so -2 never comes back. The list is cleared and
                // refilled only after the text passes the character check, and each converted
                // entry is then range-checked.
                switch (ValidCharacters(serialNrSelectTextBox.Text, true))
                {
                    case -3:
                        EmptyProbesErrorMessage(serialLineLabel.Content.ToString());
                        return -1;
                    case -1:
                        CharactersErrorMessage(serialLineLabel.Content.ToString(), false);
                        return -1;
                    default:
                        string[] serialNrs = serialNrSelectTextBox.Text.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                        serialLinesProbeNrs.Clear();

                        foreach (string i in serialNrs)
                        {
                            serialLinesProbeNrs.Add(Convert.ToUInt32(i));
                        }
                        break;
                }
            }
            catch (Exception)
            {
                ProbeRangeErrorMessage(serialLineLabel.Content.ToString());
                return -1;
            }

            foreach (uint i in serialLinesProbeNrs)
            {
                if (!ValidRange(i))
                {
                    ProbeRangeErrorMessage(serialLineLabel.Content.ToString());
                    return -1;
                }
            }

            switch (decodingOrderComboBox.SelectedIndex)
            {
                case 0: 
                    decodingOrder = DefinedDecoderSPI.DecodingOrders.MSBitFirst;
                    break;
                case 1:
                    decodingOrder = DefinedDecoderSPI.DecodingOrders.LSBitFirst;
                    break;
            }

            // The slave select lines are parsed and range-checked whether or not this box is
            // checked, but an empty field is an error only when slave select is used; otherwise it
            // gives an empty list.
            slaveSelectEnable = slaveSelectCheckBox.IsChecked == true;
            try
            {
                switch (ValidCharacters(slaveNrSelectTextBox.Text, true))
                {
                    case -3 when slaveSelectEnable:
                        EmptyProbesErrorMessage(slaveSelectCheckBox.Content.ToString());
                        return -1;
                    case -1:
                        CharactersErrorMessage(slaveSelectCheckBox.Content.ToString(), true);
                        return -1;
                    default:
                        string[] slaveNrs = slaveNrSelectTextBox.Text.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                        slaveSelectProbeNrs.Clear();

                        foreach (string i in slaveNrs)
                        {
                            slaveSelectProbeNrs.Add(Convert.ToUInt32(i));
                        }
                        break;
                }
            }
            catch (Exception)
            {
                ProbeRangeErrorMessage(slaveSelectCheckBox.Content.ToString());
                return -1;
            }

            foreach (uint i in slaveSelectProbeNrs)
            {
                if (!ValidRange(i))
                {
                    ProbeRangeErrorMessage(slaveSelectCheckBox.Content.ToString());
                    return -1;
                }
            }

            switch (slaveSelectPolarityComboBox.SelectedIndex)
            {
                case 0: 
                    slaveSelectPolarity = DefinedDecoderSPI.Polarity.ActiveHigh;
                    break;
                case 1:
                    slaveSelectPolarity = DefinedDecoderSPI.Polarity.ActiveLow;
                    break;
            }

            // Idle time is read only when its box is checked. Otherwise idleTimeValue and
            // idleTimeType keep their earlier values, and doneButton_Click still writes them to
            // the decoder.
            idleTimeEnable = idleTimeCheckBox.IsChecked == true;
            if (idleTimeEnable) 
            {
                try
                {
                    switch (ValidCharacters(idleTextBox.Text, false))
                    {
                        case -3:
                            EmptyProbesErrorMessage(idleTimeCheckBox.Content.ToString());
                            return -1;
                        case -2:
                            TooManyProbesErrorMessage(idleTimeCheckBox.Content.ToString());
                            return -1;
                        case -1:
                            CharactersErrorMessage(idleTimeCheckBox.Content.ToString(), false);
                            return -1;
                        default:
                            idleTimeValue = Convert.ToUInt32(idleTextBox.Text);
                            break;
                    }
                }
                catch (Exception)
                {
                    // Math.Pow(2, 31) is 2147483648, so the message gives 0 to 2147483648 as the
                    // allowed range. This catch is reached when the text has no valid number form
                    // or exceeds the uint maximum of 4294967295.
                    RangeErrorMessage(idleTimeCheckBox.Content.ToString(), 0, Convert.ToUInt32(Math.Pow(2, 31)));
                    return -1;
                }
                // Values from 2147483649 through 4294967295 convert without error and are rejected
                // here instead.
                if (idleTimeValue < 0 || idleTimeValue > Math.Pow(2, 31))
                {
                    RangeErrorMessage(idleTimeCheckBox.Content.ToString(), 0, Convert.ToUInt32(Math.Pow(2, 31)));
                    return -1;
                }

                switch (idleTimeTypeComboBox.SelectedIndex)
                {
                    case 0:
                        idleTimeType = DefinedDecoderSPI.IdleTimeTypes.Samples;
                        break;
                    case 1:
                        idleTimeType = DefinedDecoderSPI.IdleTimeTypes.TimeInNs;
                        break;
                }
            }

            // Frame size is validated the same way as idle time, with the same limit of 0 to 2^31,
            // and only when its box is checked.
            frameSizeEnable = frameSizeCheckBox.IsChecked == true;
            if (frameSizeEnable)
            {
                try
                {
                    switch (ValidCharacters(frameSizeTextBox.Text, false))
                    {
                        case -3:
                            EmptyProbesErrorMessage(frameSizeCheckBox.Content.ToString());
                            return -1;
                        case -2:
                            TooManyProbesErrorMessage(frameSizeCheckBox.Content.ToString());
                            return -1;
                        case -1:
                            CharactersErrorMessage(frameSizeCheckBox.Content.ToString(), false);
                            return -1;
                        default:
                            frameSizeValue = Convert.ToUInt32(frameSizeTextBox.Text);
                            break;
                    }
                }
                catch (Exception)
                {
                    RangeErrorMessage(frameSizeCheckBox.Content.ToString(), 0, Convert.ToUInt32(Math.Pow(2, 31)));
                    return -1;
                }
                if (frameSizeValue < 0 || frameSizeValue > Math.Pow(2, 31))
                {
                    RangeErrorMessage(frameSizeCheckBox.Content.ToString(), 0, Convert.ToUInt32(Math.Pow(2, 31)));
                    return -1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns -3 for empty text or text holding only commas and spaces, -2 when more than one
        /// entry is present and lists are not allowed, -1 when some entry contains no digit, and 0
        /// otherwise. The pattern only needs one digit somewhere in an entry, so an entry such as
        /// "4x" returns 0 here. Such an entry is left to the caller's conversion and catch block.
        /// </summary>
        private int ValidCharacters(string str, bool allowComma)
        {
            // Trim removes only leading and trailing commas and spaces, so " , ," counts as empty
            // while "1,,2" does not.
            if (str.Trim(',', ' ') == "")
            {
                return -3;
            }

            // Uses the same separators as CheckFields, so the entries counted here match the ones
            // converted there.
            string[] substr = str.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (!allowComma && substr.Length > 1)
            {
                return -2;
            }

            Regex digitsOnly = new Regex(@"[0-9]");
            for (int i = 0; i < substr.Length; i++)
            {
                if (!digitsOnly.IsMatch(substr[i])) 
                {
                    return -1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Shows a modal error box. The field name comes from the caption of a label or check box.
        /// </summary>
        public void EmptyProbesErrorMessage(string fieldName)
        {
            string message = "Field \"";
            message += fieldName;
            message += "\" is empty.";

            MessageBox.Show(message, "Empty Field Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void TooManyProbesErrorMessage(string fieldName)
        {
            string message = "Field \"";
            message += fieldName;
            message += "\" may only contain one probe number.";

            MessageBox.Show(message, "Too Many Probes Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// With allowComma the text reads "may only contain one or more comma separated integer
        /// positive values."; without it, the text reads "may only contain one integer positive
        /// value."
        /// </summary>
        public void CharactersErrorMessage(string fieldName, bool allowComma)
        {
            string message = "Field \"";
            message += fieldName;
            message += "\" may only contain one ";
            if (allowComma)
            {
                message += "or more comma separated ";
            }
            message += "integer positive ";
            if (allowComma)
            {
                message += "values.";
            }
            else
            {
                message += "value.";
            }

            MessageBox.Show(message, "Invalid Characters Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Both bounds are inclusive and are read from the main window's config store on every
        /// call.
        /// </summary>
        private bool ValidRange(uint probeNr)
        {
            if ((probeNr >= mw.configStore.firstProbe) && (probeNr <= mw.configStore.lastProbe))
            {
                return true;
            }
            return false;
        }

        public void ProbeRangeErrorMessage(string fieldName)
        {
            string message = "The probe number for field \"";
            message += fieldName;
            message += "\" must be at least ";
            message += mw.configStore.firstProbe;
            message += " and maximum ";
            message += mw.configStore.lastProbe;
            message += ".";

            MessageBox.Show(message, "Probe Number Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Used for idle time and frame size, which are limits rather than probe numbers.
        /// </summary>
        public void RangeErrorMessage(string fieldName, uint min, uint max)
        {
            string message = "Field \"";
            message += fieldName;
            message += "\" must be at least ";
            message += min;
            message += " and maximum ";
            message += max;
            message += ".";

            MessageBox.Show(message, "Range Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public bool Done()
        {
            return done;
        }

        /// <summary>
        /// Closes without setting done, so Done() stays false and the working copy keeps what
        /// SetDecoder loaded.
        /// </summary>
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Validation runs before the name check, so an empty name is reported only after all other
        /// fields pass.
        /// </summary>
        private void doneButton_Click(object sender, RoutedEventArgs e)
        {
            if (CheckFields() != 0)
            {
                return;
            }
            if (nameTextBox.Text == "")
            {
                MessageBox.Show("Please enter a decoder name.", "", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            _decoder.Name = nameTextBox.Text;

            _decoder.ProbeNrClock = clockProbeNr;
            _decoder.ClockSamplingEdge = clockSamplingEdge;

            // Copies the lists again so the working copy does not share them with this window's
            // fields.
            _decoder.SerialLines = serialLinesProbeNrs.GetRange(0, serialLinesProbeNrs.Count());
            _decoder.DecodingOrder = decodingOrder;

            _decoder.SlaveSelectEnable = slaveSelectEnable;
            _decoder.SlaveSelectLines = slaveSelectProbeNrs.GetRange(0, slaveSelectProbeNrs.Count());
            _decoder.SlaveSelectPolarity = slaveSelectPolarity;

            _decoder.IdleTimeEnable = idleTimeEnable;
            _decoder.IdleTimeValue = idleTimeValue;
            _decoder.IdleTimeType = idleTimeType;

            _decoder.FrameSizeEnable = frameSizeEnable;
            _decoder.FrameSizeValue = frameSizeValue;

            done = true;
            this.Close();
            return;
        }

        /// <summary>
        /// Together with the two handlers below, this makes the three check boxes act like radio
        /// buttons. A click on a box that was checked has already unchecked it before Click fires,
        /// so the handler sets it back, and the other two boxes are cleared. Exactly one box is
        /// checked after any of these clicks.
        /// </summary>
        private void slaveSelectCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (slaveSelectCheckBox.IsChecked == false)
            {
                slaveSelectCheckBox.IsChecked = true;
            }

            idleTimeCheckBox.IsChecked = false;
            frameSizeCheckBox.IsChecked = false;
        }

        private void idleTimeCheckBox_Click(object sender, RoutedEventArgs e)
        {
            slaveSelectCheckBox.IsChecked = false;

            if (idleTimeCheckBox.IsChecked == false)
            {
                idleTimeCheckBox.IsChecked = true;
            }

            frameSizeCheckBox.IsChecked = false;
        }

        private void frameSizeCheckBox_Click(object sender, RoutedEventArgs e)
        {
            slaveSelectCheckBox.IsChecked = false;
            idleTimeCheckBox.IsChecked = false;

            if (frameSizeCheckBox.IsChecked == false)
            {
                frameSizeCheckBox.IsChecked = true;
            }
        }
    }
}
