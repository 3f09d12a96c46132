/*
 * Code-behind for a trigger settings control. When the trigger type changes, the sample-count
 * textbox and labels are enabled only for the TRIGGER_TYPE_NR_OF_SAMPLES index. The main window's
 * stop button is checked only for TRIGGER_TYPE_WHILE_VALID, and that state is also passed to
 * StopChecked. Numeric text boxes use preview handlers that swallow the V key and any typed text
 * containing no digit.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using LogStormStudio.Ctrl.Configuration;

namespace LogStormStudio.Uc.ConfigTrigger {
    public partial class ConfigTriggerCommon : UserControl {

        public ConfigTriggerCommon() {
            InitializeComponent();
        }

        private void triggerType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            MainWnd mainWnd = (MainWnd)Application.Current.MainWindow;
            ComboBox triggerTypeComboBox = (sender as ComboBox);

            #region Handling of triggerType Events
            // Disabled controls are also dimmed to half opacity, and the matching label in the
            // main window's trigger panel follows the same rule so both stay in step.
            numberOfSamplesTextBox.IsEnabled = (triggerTypeComboBox.SelectedIndex == TriggerCommon.TRIGGER_TYPE_NR_OF_SAMPLES) ? true : false;
            numberOfSamplesTextBox.Opacity = (triggerTypeComboBox.SelectedIndex == TriggerCommon.TRIGGER_TYPE_NR_OF_SAMPLES) ? 1 : 0.5;
            numberOfSamplesLabel.IsEnabled = (triggerTypeComboBox.SelectedIndex == TriggerCommon.TRIGGER_TYPE_NR_OF_SAMPLES) ? true : false;
            numberOfSamplesLabel.Opacity = (triggerTypeComboBox.SelectedIndex == TriggerCommon.TRIGGER_TYPE_NR_OF_SAMPLES) ? 1 : 0.5;
            mainWnd.ConfigTrigger.configTriggerLabelCommon.nrOfSamplesLabel.IsEnabled = (triggerTypeComboBox.SelectedIndex == TriggerCommon.TRIGGER_TYPE_NR_OF_SAMPLES) ? true : false;
            mainWnd.ConfigTrigger.configTriggerLabelCommon.nrOfSamplesLabel.Opacity = (triggerTypeComboBox.SelectedIndex == TriggerCommon.TRIGGER_TYPE_NR_OF_SAMPLES) ? 1 : 0.5;  
            #endregion

            // Any other trigger type unchecks the stop button; StopChecked is called directly with
            // the same value as IsChecked.
            bool stopped = (triggerTypeComboBox.SelectedIndex == TriggerCommon.TRIGGER_TYPE_WHILE_VALID) ? true : false;
            mainWnd.ConfigTrigger.stopButton.IsChecked = stopped;
            mainWnd.ConfigTrigger.StopChecked(stopped);
        }
 
        private void textBox_PreviewKeyDown(object sender, KeyEventArgs e) {
            DisablePaste(ref e);
        }

        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            FilterNonNumeric(ref e);
        }

        private void DisablePaste(ref KeyEventArgs e) {
            // Every V key press is blocked regardless of modifiers, so Ctrl+V paste cannot reach
            // the box.
            if (e.Key == Key.V) {
                e.Handled = true;
            }
        }

        private void FilterNonNumeric(ref TextCompositionEventArgs e) {
            // The pattern is unanchored, so input passes when it contains at least one digit; a
            // single typed character passes only if it is 0 to 9.
            Regex regex = new Regex("[0-9]");
            if (!regex.IsMatch(e.Text)) {
                e.Handled = true;
            }        
        }

     }
}
