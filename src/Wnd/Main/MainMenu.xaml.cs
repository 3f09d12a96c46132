/*
 * Handles the main menu. Exit, license, update, help and about commands close the main window,
 * open a dialog or launch the help page. Clicking a recent-project label offers to save a modified
 * project, then resets the config store, clears the GUI, loads the labelled file and raises the
 * new-project event. Each View item pairs a click handler, which flips its check and shows or
 * hides a pane, with a visibility handler that UserControl_Loaded attaches. The visibility handler
 * copies the pane's actual visibility back into the check, so menu and panes stay in step
 * whichever side changes them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.IO;

using LogStormStudio.Wnd.About;
using LogStormStudio.Ctrl.PrjFile;
using Microsoft.Win32;
using LogStormStudio.Wnd.License;

namespace LogStormStudio.Wnd.Main
{
    public partial class MainMenu : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Main window cached by UserControl_Loaded and used by every View handler; it stays null
        /// if no main window existed when the control loaded.
        /// </summary>
        MainWnd mw;

        public MainMenu()
        {
            InitializeComponent();
            // MainWnd takes this list as its RecentFilesList, so it is made before the MainWnd
            // constructor reads it; its constructor loads Recent.ini.
            recentProjectsSubMenu.ItemsSource = new RecentProjectsList();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Calls the main window's Close, so its closing handlers run just as for a title-bar
            // close.
            MainWnd mw = (MainWnd)System.Windows.Application.Current.MainWindow;
            mw.Close();
        }

        public void InstallLicense_Click(object sender, RoutedEventArgs e)
        {

            LicenseWnd lw = new LicenseWnd();
            // Modal: this call blocks until the license window closes.
            lw.ShowDialog();
        }

        public void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            CheckForUpdatesWnd fuw = new CheckForUpdatesWnd(true);
            fuw.ShowDialog();
        }

        public void OnlineHelp_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute lets the shell open the address with the default browser; without it
            // Process.Start would try to run the string as an executable.
            Process.Start(new ProcessStartInfo("http://help.logstorm.example/kb/article/AA-00629/0/Log-Storm-Studio-users-guide.html") { UseShellExecute = true });
        }

        public void About_Click(object sender, RoutedEventArgs e)
        {
            AboutWnd aw = new AboutWnd();
            aw.ShowDialog();
        }

        #region File

        private void recentProjectLabel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            // Set only when the user answers Yes to the save prompt; it decides whether the save
            // dialog is shown before loading.
            bool answerSaveProj = false;
            bool? result = true;
            MainWnd mw = (MainWnd)System.Windows.Application.Current.MainWindow;
            Registry registry = mw.registry;

            //save project check
            if (registry.ProjectFileName != "" && registry.ProjectModified == true)
            {
                // Cancel is the default result. Yes saves first and No drops the changes. Cancel,
                // or closing the box, lands in the default branch and returns with the current
                // project left loaded.
                MessageBoxResult answerSaveQuestion =
                    MessageBox.Show("Project has been modified, save first?", "Save project ?",
                    MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Question, MessageBoxResult.Cancel);

                switch (answerSaveQuestion)
                {
                    case MessageBoxResult.Yes:
                        answerSaveProj = true;
                        break;
                    case MessageBoxResult.No:
                        break;
                    default:
                        return;
                }
            }

            //save project dialog
            if (answerSaveProj == true)
            {
                // Starts on the current project name. Cancelling this dialog aborts the whole
                // load, so the modified project is not discarded.
                SaveFileDialog dlg = new SaveFileDialog();

                dlg.Title = "Save Project";
                dlg.FileName = mw.registry.ProjectFileName;
                dlg.DefaultExt = ".txt";
                dlg.Filter = "Log Storm Project Files (*.lsp)|*.lsp|All Files (*.*)|*.*";

                // Show save file dialog box
                result = dlg.ShowDialog();

                if (result == true)
                {
                    // The chosen name becomes the project name before saving, so saving to a new
                    // path also renames the project. SavePrjFile's instance is not used
                    // afterwards; only its constructor runs here.
                    mw.registry.SetProjectFileName(dlg.FileName);
                    SavePrjFile spf = new SavePrjFile(mw.registry.ProjectFileName);
                }
                else
                    return;
            }

            //load project
            mw.configStore.Reset();
            // The store is reset and the GUI cleared before the new name is set and the file
            // loaded, so the loaded project starts from empty state.
            mw.ClearGui();
            // The label's content is the project path shown in the recent list, and it is used
            // directly as the file name to load.
            mw.registry.SetProjectFileName(((Label)sender).Content.ToString());
            LoadPrjFile loadPrjFile = new LoadPrjFile(mw.registry.ProjectFileName);

            //call the event for tabs to reset themselves
            mw.RaiseNewProjectEvent();
        }
        #endregion

        #region View checkboxes toggle methods
        /// <summary>
        /// Inverts the check on the clicked MenuItem; the Click handlers call this first and then
        /// act on the new state.
        /// </summary>
        private void ToggleChecked(object sender)
        {
            ((MenuItem)sender).IsChecked = !((MenuItem)sender).IsChecked;
        }

        private Boolean IsChecked(object sender)
        {
            return ((MenuItem)sender).IsChecked;
        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Looked up at load time; the null check skips all handler wiring when no main window
            // is set.
            mw = (MainWnd)System.Windows.Application.Current.MainWindow;
            if (mw != null)
            {
                // Attach handlers to keep menu check status in sync
                mw.loggingConfiguration.IsVisibleChanged += new EventHandler(loggingConfiguration_VisibilityChanged);
                mw.triggerConfiguration.IsVisibleChanged += new EventHandler(triggerConfiguration_VisibilityChanged);
                mw.historyList.IsVisibleChanged += new EventHandler(historyList_VisibilityChanged);
                mw.runs.IsVisibleChanged += new EventHandler(runs_VisibilityChanged);
                mw.overflows.IsVisibleChanged += new EventHandler(overflows_VisibilityChanged);
                mw.samples.IsVisibleChanged += new EventHandler(samples_VisibilityChanged);
                mw.groups.IsVisibleChanged += new EventHandler(groups_VisibilityChanged);
                mw.statusPaneContent.IsVisibleChanged += new EventHandler(status_VisibilityChanged);
                mw.outputPaneContent.IsVisibleChanged += new EventHandler(output_VisibilityChanged);
            }
        }

        private void loggingConfiguration_Click(object sender, RoutedEventArgs e)
        {
            ToggleChecked(sender);
            // For example, clicking a checked item unchecks it, so the pane is hidden. The later
            // visibility event then sets the check to the same false value.
            if (IsChecked(sender))
                mw.loggingConfiguration.Show();
            else
                mw.loggingConfiguration.Hide();
        }

        private void loggingConfiguration_VisibilityChanged(object sender, EventArgs e)
        {
            // Copies the pane's real visibility into the check, so a pane hidden or shown outside
            // the menu still updates the item.
            mw.MainMenu.loggingConfiguration.IsChecked = mw.loggingConfiguration.IsVisible;
        }

        private void triggerConfiguration_Click(object sender, RoutedEventArgs e)
        {
            ToggleChecked(sender);
            if (IsChecked(sender))
                mw.triggerConfiguration.Show();
            else
                mw.triggerConfiguration.Hide();
        }

        private void triggerConfiguration_VisibilityChanged(object sender, EventArgs e)
        {
            // Same sync as the logging pane: the check follows the trigger pane's visibility.
            mw.MainMenu.triggerConfiguration.IsChecked = mw.triggerConfiguration.IsVisible;
        }

        private void historyList_Click(object sender, RoutedEventArgs e)
        {
            ToggleChecked(sender);
            if (IsChecked(sender))
                mw.historyList.Show();
            else
                mw.historyList.Hide();
        }

        private void historyList_VisibilityChanged(object sender, EventArgs e)
        {
            // Keeps the history item's check equal to the history pane's visibility.
            mw.MainMenu.historyList.IsChecked = mw.historyList.IsVisible;
        }


        private void runs_Click(object sender, RoutedEventArgs e)
        {
            ToggleChecked(sender);
            if (IsChecked(sender))
                mw.runs.Show();
            else
                mw.runs.Hide();
        }

        private void runs_VisibilityChanged(object sender, EventArgs e)
        {
            // Keeps the runs item's check equal to the runs pane's visibility.
            mw.MainMenu.runs.IsChecked = mw.runs.IsVisible;
        }


        private void overflows_Click(object sender, RoutedEventArgs e)
        {
            ToggleChecked(sender);
            if (IsChecked(sender))
                mw.overflows.Show();
            else
                mw.overflows.Hide();
        }

        private void overflows_VisibilityChanged(object sender, EventArgs e)
        {
            // Keeps the overflows item's check equal to the overflows pane's visibility.
            mw.MainMenu.overflows.IsChecked = mw.overflows.IsVisible;
        }


        private void samples_Click(object sender, RoutedEventArgs e)
        {
            ToggleChecked(sender);
            if (IsChecked(sender))
                mw.samples.Show();
            else
                mw.samples.Hide();
        }

        private void samples_VisibilityChanged(object sender, EventArgs e)
        {
            // Keeps the samples item's check equal to the samples pane's visibility.
            mw.MainMenu.samples.IsChecked = mw.samples.IsVisible;
        }


        private void groups_Click(object sender, RoutedEventArgs e)
        {
            ToggleChecked(sender);
            if (IsChecked(sender))
                mw.groups.Show();
            else
                mw.groups.Hide();
        }

        private void groups_VisibilityChanged(object sender, EventArgs e)
        {
            // Keeps the groups item's check equal to the groups pane's visibility.
            mw.MainMenu.groups.IsChecked = mw.groups.IsVisible;
        }


        private void status_Click(object sender, RoutedEventArgs e)
        {
            ToggleChecked(sender);
            // Shows or hides statusPaneContent, the same object whose visibility event calls
            // status_VisibilityChanged.
            if (IsChecked(sender))
                mw.statusPaneContent.Show();
            else
                mw.statusPaneContent.Hide();
        }

        private void status_VisibilityChanged(object sender, EventArgs e)
        {
            // The check is read from StatusUC's visibility, while the event that triggers this
            // comes from statusPaneContent.
            mw.MainMenu.status.IsChecked = mw.StatusUC.IsVisible;
        }


        private void output_Click(object sender, RoutedEventArgs e)
        {
            ToggleChecked(sender);
            // Shows or hides outputPaneContent, the same object whose visibility event calls
            // output_VisibilityChanged.
            if (IsChecked(sender))
                mw.outputPaneContent.Show();
            else
                mw.outputPaneContent.Hide();
        }

        private void output_VisibilityChanged(object sender, EventArgs e)
        {
            // The check is read from OutputUC's visibility, while the event that triggers this
            // comes from outputPaneContent.
            mw.MainMenu.output.IsChecked = mw.OutputUC.IsVisible;
        }
    }
}
