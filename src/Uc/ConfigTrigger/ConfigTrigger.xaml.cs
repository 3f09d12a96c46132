/*
 * Code-behind for the trigger configuration panel. SetConfigStore keeps the configuration, gives
 * the start and stop sections their unpressed look and binds the child controls to the trigger
 * objects. The start, stop and capture toggles enable or dim the matching pattern editor, and the
 * start and stop toggles do the same for the pre- or post-fetch fields. The stop toggle also
 * switches the trigger type selection. Several controls are reached through the main window's
 * ConfigTrigger rather than through this instance's own fields.
 */
using System.Windows;
using System.Windows.Controls;

using LogStormStudio.Ctrl.Configuration;
using LogStormStudio.Ctrl;


namespace LogStormStudio.Uc.ConfigTrigger
{
	/// <summary>
	/// Interaction logic for ConfigTrigger.xaml
	/// </summary>
	public partial class ConfigTrigger : System.Windows.Controls.UserControl
	{
		// Start trigger selection IDs
		private const int TRIGGER_START		= 0;
		private const int TRIGGER_VALIDATION	= 1;
		private const int TRIGGER_STOP		= 2;

		/// <summary>
		/// Null until SetConfigStore is called; SetDataContext does nothing while it is null.
		/// </summary>
		private ConfigStore configStore = null;

		public ConfigTrigger()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Here true works the inverse way to the toggle helpers: the stop button and sample count
		/// box are disabled and dimmed to 0.5.
		/// </summary>
		private void DisplayForceFixedLengthMode(bool enable)
		{
			MainWnd mainWnd = (Application.Current.MainWindow as MainWnd);
			double opacity = enable ? 0.50 : 1.00;

			if (enable)
			{
				mainWnd.ConfigTrigger.stopButton.IsChecked = false;
				// Called directly as well, so the post-fetch fields are dimmed even when the
				// button was already unchecked and no Unchecked event fires.
				StopChecked(false);
			}

			mainWnd.ConfigTrigger.stopButton.IsEnabled = !enable;
			mainWnd.ConfigTrigger.stopButton.Opacity = opacity;

			mainWnd.ConfigTrigger.configTriggerCommon.numberOfSamplesTextBox.IsEnabled = !enable;
			mainWnd.ConfigTrigger.configTriggerCommon.numberOfSamplesTextBox.Opacity = opacity;
		}

		public void SetConfigStore(ref ConfigStore configStore)
		{
			this.configStore = configStore;
			// Gives both sections their disabled look before the controls are bound.
			StartChecked(false);
			StopChecked(false);
			SetDataContext();
		}

		public void Refresh()
		{
			// Clearing each DataContext first turns the reassignment into a real change, so
			// bindings re-evaluate even when the same trigger objects are set again.
			configTriggerCommon.DataContext = null;
			startButton.DataContext = null;
			configTriggerPatternStart.DataContext = null;
			stopButton.DataContext = null;
			configTriggerPatternStop.DataContext = null;
			captureButton.DataContext = null;
			configTriggerPatternValid.DataContext = null;

			SetDataContext();
		}

		private void SetDataContext()
		{
			if (configStore == null)
			{
				return;
			}

			if (configStore.trigger == null)
			{
				return;
			}

			// If any pattern object is missing, nothing is bound, so after Refresh every context
			// stays null.
			if ((configStore.trigger.triggerPatternStart == null) ||
				(configStore.trigger.triggerPatternStop == null) ||
				(configStore.trigger.triggerPatternValid == null))
			{
				return;
			}

			configTriggerCommon.DataContext = configStore.trigger.triggerCommon;
			startButton.DataContext = configStore.trigger.triggerPatternStart;
			configTriggerPatternStart.DataContext = configStore.trigger.triggerPatternStart;
			stopButton.DataContext = configStore.trigger.triggerPatternStop;
			configTriggerPatternStop.DataContext = configStore.trigger.triggerPatternStop;
			captureButton.DataContext = configStore.trigger.triggerPatternValid;
			configTriggerPatternValid.DataContext = configStore.trigger.triggerPatternValid;
		}

		private void triggerSelectionComobBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SetDataContext();
		}

		private void startButton_Checked(object sender, RoutedEventArgs e)
		{
			StartChecked(true);
		}

		private void startButton_Unchecked(object sender, RoutedEventArgs e)
		{
			StartChecked(false);
		}

		private void StartChecked(bool pressed)
		{
			MainWnd mainWindow = (Application.Current.MainWindow as MainWnd);
			bool enable = pressed;
			// Pressed shows the fields enabled and fully opaque; unpressed shows them disabled at
			// half opacity.
			double opacity = pressed ? 1.00 : 0.50;

			configTriggerPatternStart.IsEnabled = enable;
			mainWindow.ConfigTrigger.configTriggerLabelCommon.preFetchingLabel.IsEnabled = enable;
			mainWindow.ConfigTrigger.configTriggerLabelCommon.preFetchingLabel.Opacity = opacity;
			mainWindow.ConfigTrigger.configTriggerCommon.preFecthingTextBox.IsEnabled = enable;
			mainWindow.ConfigTrigger.configTriggerCommon.preFecthingTextBox.Opacity = opacity;
			mainWindow.ConfigTrigger.configTriggerCommon.preFecthingLabel.IsEnabled = enable;
			mainWindow.ConfigTrigger.configTriggerCommon.preFecthingLabel.Opacity = opacity;
		}

		private void stopButton_Checked(object sender, RoutedEventArgs e)
		{
			StopChecked(true);
		}

		private void stopButton_Unchecked(object sender, RoutedEventArgs e)
		{
			StopChecked(false);
		}

		public void StopChecked(bool pressed)
		{
			MainWnd mainWindow = (Application.Current.MainWindow as MainWnd);
			bool enable = pressed;
			double opacity = pressed ? 1.00 : 0.50;

			configTriggerPatternStop.IsEnabled = enable;
			mainWindow.ConfigTrigger.configTriggerLabelCommon.postFetchingLabel.IsEnabled = enable;
			mainWindow.ConfigTrigger.configTriggerLabelCommon.postFetchingLabel.Opacity = opacity;
			mainWindow.ConfigTrigger.configTriggerCommon.postFecthingTextBox.IsEnabled = enable;
			mainWindow.ConfigTrigger.configTriggerCommon.postFecthingTextBox.Opacity = opacity;
			mainWindow.ConfigTrigger.configTriggerCommon.postFecthingLabel.IsEnabled = enable;
			mainWindow.ConfigTrigger.configTriggerCommon.postFecthingLabel.Opacity = opacity;

			// Pressed selects item 0 of triggerType, unpressed item 1.
			mainWindow.ConfigTrigger.configTriggerCommon.triggerType.SelectedIndex = enable ? 0 : 1;
		}

		private void captureButton_Checked(object sender, RoutedEventArgs e)
		{
			// The capture toggle only enables or disables the valid-pattern editor and leaves
			// opacity alone.
			configTriggerPatternValid.IsEnabled = true;
		}

		private void captureButton_Unchecked(object sender, RoutedEventArgs e)
		{
			configTriggerPatternValid.IsEnabled = false;
		}
	}
}
