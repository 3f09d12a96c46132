/*
 * Dialog that collects options for a GTKWave export: an optional sample range checked against min
 * and max labels, a subset of group names taken from the group view's column headers, and
 * raw-sample, sample-number and decoder flags. SetMinMax and SetDecoder fill the labels and the
 * decoder box. MakeVisible then refreshes the range fields and both group lists and shows the
 * window. OK_Click validates the input, writes the choices into the main window's gtkWaveConfig
 * and calls WriteFiles.Go. A normal close only hides the window, so its lists and settings carry
 * over to the next showing; ForceClose really closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using LogStormStudio.Ctrl.Configuration;
using LogStormStudio.Ctrl.OutputFiles;
using LogStormStudio.Uc.Result;

namespace LogStormStudio.Wnd.GTKWave
{
    /// <summary>
    /// Interaction logic for GTKWave.xaml
    /// </summary>
    public partial class GTKWave : Window, INotifyPropertyChanged // Window makes it a Window
    {
        /**********************************************
         * Debug
         **********************************************/
        #region Debug

        const bool DEBUG_DISABLE_RANGE_CHECK = false;

        #endregion

        /**********************************************
         * Main window pointer
         **********************************************/
        #region MainWindow global pointer

        private MainWnd mw;

        #endregion


        /// <summary>
        /// While this is false, closing only hides the window; ForceClose sets it so that Close
        /// really closes.
        /// </summary>
        private bool forceClose;
        private uint firstSample = 1;
        /// <summary>
        /// The setters raise PropertyChanged, so bindings on the range text boxes, whose
        /// DataContext is this window, pick up new values.
        /// </summary>
        public uint FirstSample
        { get { return this.firstSample; } set { this.firstSample = value; NotifyPropertyChanged("FirstSample"); } }

        private uint lastSample = 1;
        public uint LastSample
        { get { return this.lastSample; } set { this.lastSample = value; NotifyPropertyChanged("LastSample"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info) { if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(info)); } }
        public AvailableItems availableGroups;
        public SelectedItems selectedGroups;
        /// <summary>
        /// The group names come from the column headers of this control's filtered samples list
        /// view.
        /// </summary>
        private LogStormStudio.Uc.Result.GroupUC groupUC;

        // Constructor
        public GTKWave(ref LogStormStudio.Uc.Result.GroupUC groupUC) 
        {
            this.InitializeComponent();
            this.mw = (MainWnd)Application.Current.MainWindow;
            this.availableGroups = new AvailableItems();
            this.selectedGroups = new SelectedItems();
            this.firstSampleTextBox.DataContext = this;
            this.lastSampleTextBox.DataContext = this;
            this.availableGroupsListView.ItemsSource = this.availableGroups;
            this.selectedGroupsListView.ItemsSource = this.selectedGroups;
            this.groupUC = groupUC;
        }

        private void FindGroupNames(ref List<string> groupList)
        {
            // Column 0 is skipped and every later header becomes a group name. For example,
            // headers X, A and B give A and B.
            GridView gridView = this.groupUC.filteredSamplesListView.View as GridView;
            for(int i = 1; i < gridView.Columns.Count; i++)
            {
                groupList.Add(gridView.Columns[i].Header.ToString());
            }
        }

        /// <summary>
        /// NoSamples, UpdateSampleSelection and ValidInputs read these labels back, and "-" means
        /// there are no samples.
        /// </summary>
        public void SetMinMax(string min, string max)
        {
            minLabel.Content = min;
            maxLabel.Content = max;
        }
        
        public void SetDecoder()
        {
            // The box starts hidden with placeholder text. Only a configured decoder makes it
            // visible, shows the decoder's name and checks it. Once OK has cleared the decoder,
            // the next call hides the box again.
            decoderGroupBox.Visibility = Visibility.Collapsed;
            decoderCheckBox.Content = "-";
            if(mw.configStore.gtkWaveConfig.decoder != null)
            {
                LogStormStudio.Decoders.Wnd.DefinedDecoderTypes type = (LogStormStudio.Decoders.Wnd.DefinedDecoderTypes)mw.configStore.gtkWaveConfig.decoder.Type;
                decoderGroupBox.Visibility = Visibility.Visible;
                decoderCheckBox.Content = mw.configStore.gtkWaveConfig.decoder.Name;
                decoderCheckBox.IsChecked = true;

            }
        }

        public void MakeVisible()
        {
            // This check comes first because later steps may convert the min and max labels to
            // numbers, which fails on "-".
            if(NoSamples())
            {
                System.Windows.MessageBox.Show("No samples to display.", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }
            List<string> groupList = new List<string>();
            List<string> cleanList = new List<string>();

            // The range fields follow the check box, which a project load may have set: with
            // "display all" checked they are hidden and reset to the full min..max range.
            this.UpdateSampleSelection(displayAllSamplesCheckBox.IsChecked != true);

            SetPosition();
            // The headers are gathered fresh on each showing. New names join the available list,
            // names no longer present leave both lists, and existing selections are otherwise
            // kept.
            FindGroupNames(ref groupList);
            UpdateAvailableGroups(groupList);
            CleanupGroups(groupList);
            this.Visibility = Visibility.Visible;
        }

        private bool NoSamples()
        {
            // The "-" placeholder in the min label marks an empty result.
            return (string)minLabel.Content == "-";
        }

        public void ForceClose()
        {
            // Without this flag, Window_Closing would cancel the close and hide the window
            // instead.
            this.forceClose = true;
            this.Close();
        }

        /**********************************************
         * Event functions
        **********************************************/
        #region Event Functions

        private void displayAllSamplesCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking shows the range fields; checking hides them and resets the range to
            // min..max.
            this.UpdateSampleSelection(displayAllSamplesCheckBox.IsChecked == false);
        }

        /// <summary>
        /// Fields are shown when "display all" is unchecked. Hiding them copies min/max into
        /// FirstSample and LastSample so the range covers everything.
        /// </summary>
        private void UpdateSampleSelection(bool show)
        {
            Visibility visible = Visibility.Collapsed;
            if(show) { visible = Visibility.Visible; }
            firstSampleLabel.Visibility = visible;
            firstSampleTextBox.Visibility = visible;
            minStaticLabel.Visibility = visible;
            minLabel.Visibility = visible;
            lastSampleLabel.Visibility = visible;
            lastSampleTextBox.Visibility = visible;
            maxStaticLabel.Visibility = visible;
            maxLabel.Visibility = visible;
            // Hiding also resets the range, so labels 3 and 90 give FirstSample 3 and LastSample
            // 90, and a hidden range never excludes samples.
            if(!show)
            {
                FirstSample = Convert.ToUInt32(minLabel.Content);
                LastSample = Convert.ToUInt32(maxLabel.Content);
            }
        }
        #endregion

        /**********************************************
         * Helper functions
        **********************************************/
        #region Helper Functions

        private void SetPosition()
        {
            // When the main window is maximized, its Left and Top are not used, and the dialog is
            // centered on its size alone. In normal state, a main window at Left 100 and width
            // 1000 with a dialog width of 400 gives Left 100 + 300 = 400.
            if (mw.WindowState == WindowState.Maximized)
            {
                this.Left = (mw.ActualWidth - this.ActualWidth) / 2;
                this.Top = (mw.ActualHeight - this.ActualHeight) / 2;
            }
            else
            {
                this.Left = mw.Left + (mw.ActualWidth - this.ActualWidth) / 2;
                this.Top = mw.Top + (mw.ActualHeight - this.ActualHeight) / 2;
            }
        }

        private void UpdateAvailableGroups(List<string> groupList)
        {
            // Check if sorting is necessary
            bool sort = false;

            // Check if new items must be appended in the list
            foreach(string group in groupList)
            {
                // A name counts as new only if it is in neither list, so a selected group is not
                // offered twice. With available {A}, selected {B} and headers A, B, C, only C is
                // added.
                Item item = new Item(group);

                bool available = this.availableGroups.ItemInList(item);
                bool selected = this.selectedGroups.ItemInList(item);

                // New item found
                if(!available && !selected)
                {
                    this.availableGroups.Add(item);
                    sort = true;
                }
            }

            // Sort now
            if(sort)
            {
                // Sorting runs only when something was appended, so an unchanged list keeps its
                // order.
                Sort(this.availableGroups);
            }


        }

        private void CleanupGroups(List<string> groupList)
        {
            // i advances only when an item stays, because Remove shifts the next item into slot i.
            int i = 0;
            // Clean up available groups list
            while(i < this.availableGroups.Count)
            {
                Item item = this.availableGroups[i];

                // Remove outdated item
                if(!groupList.Contains(item.Name))
                {
                    this.availableGroups.Remove(item);
                }
                else
                {
                    ++i;
                }
            }

            // Clean up selected groups list
            i = 0;
            // The same pass runs over the selected groups, so a group that has vanished from the
            // headers is dropped from the export choices too.
            while(i < this.selectedGroups.Count)
            {
                Item item = this.selectedGroups[i];

                // Remove outdated item
                if (!groupList.Contains(item.Name))
                {
                    this.selectedGroups.Remove(item);
                }
                else
                {
                    ++i;
                }
            }
        }

        private void Sort(ItemList itemList)
        {
            itemList.Sort();
        }

        #endregion

        /**********************************************
         * Button functions
        **********************************************/
        #region Button Functions

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Normal closes, including Escape and Cancel, become a hide, so the lists and settings
            // survive until the next MakeVisible.
            if(!this.forceClose)
            {
                this.Visibility = Visibility.Hidden;
                e.Cancel = true;
            }
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
            }
        }
        
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // On invalid input the dialog stays open, and ValidInputs has already shown an error
            // box.
            if(ValidInputs())
            {
                WriteFiles writeFiles = new WriteFiles();

                List<string> list = new List<string>();
                // Names are copied in the selected list's current order, which the sort check box
                // may have changed.
                for(int i = 0; i < this.selectedGroups.Count<Item>(); i++)
                {
                    list.Add(this.selectedGroups[i].Name);

                }

                mw.configStore.gtkWaveConfig.displayRawSamples = displayRawSamples.IsChecked == true ? true : false;
                mw.configStore.gtkWaveConfig.displaySampleNumbers = displaySampleNumbers.IsChecked == true ? true : false;
                mw.configStore.gtkWaveConfig.groupList = list;
                // An unchecked decoder box clears the decoder in the shared config, not just for
                // this export.
                if (decoderCheckBox.IsChecked != true) mw.configStore.gtkWaveConfig.decoder = null;

                // The config is updated before Go runs, and the dialog hides only afterwards.
                writeFiles.Go();
                this.Close();
            }
        }
        
        private Boolean ValidInputs()
        {
            // The range checks apply only when "display all" is explicitly unchecked; a checked or
            // indeterminate box skips them.
            if (displayAllSamplesCheckBox.IsChecked == false)
            {
                try
                {
                    // The raw text is parsed here only to reject bad input; the range checks below
                    // compare the FirstSample and LastSample properties. Convert.ToUInt32 throws
                    // on non-digits, on negatives and on values above UInt32.MaxValue.
                    Convert.ToUInt32(firstSampleTextBox.Text);
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show("The first sample value contains invalid characters", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return false;
                }

                try
                {
                    Convert.ToUInt32(lastSampleTextBox.Text);
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show("The last sample value contains invalid characters", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return false;
                }

                // Both bounds are inclusive: with min 5 and max 90, values from 5 to 90 pass,
                // while 4 or 91 fails.
                if (FirstSample < Convert.ToUInt32(minLabel.Content))
                {
                    System.Windows.MessageBox.Show("The first sample value must be larger than or equal to " + minLabel.Content + ".", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return false;
                }

                if (LastSample > Convert.ToUInt32(maxLabel.Content))
                {
                    System.Windows.MessageBox.Show("The last sample value must be smaller than or equal to " + maxLabel.Content + ".", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return false;
                }

                // Equal values pass, so a single-sample range such as 7..7 is allowed.
                if (FirstSample > LastSample)
                {
                    System.Windows.MessageBox.Show("The first sample value must be smaller than the last sample value.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return false;
                }
            }
            
            return true;
        }
        
        private void addOneGroupButton_Click(object sender, RoutedEventArgs e)
        {
            System.Collections.IList selectedItems = this.availableGroupsListView.SelectedItems;
            Item item = null;
            int size = selectedItems.Count;

            // The count is read first because the selection shrinks as items move. Index 0 is used
            // each time because removing an item from availableGroups drops it from the list
            // view's selection.
            for (int i = 0; i < size; ++i)
            {
                item = (Item)selectedItems[0];
                this.selectedGroups.Add(item);
                this.availableGroups.Remove(item);
            }

            // The selected list is sorted only when the sort box is checked; otherwise new items
            // stay at its end.
            if(size != 0 && sortGroupsListCheckBox.IsChecked == true)
            {
                Sort(this.selectedGroups);
            }
        }
        
        private void addAllGroupsButton_Click(object sender, RoutedEventArgs e)
        {
            Item item = null;
            int size = this.availableGroups.Count;

            // The loop always takes the first item, so it drains the available list in its current
            // order.
            for(int i = 0; i < size;  ++i)
            {
                item = this.availableGroups[0];
                this.selectedGroups.Add(item);
                this.availableGroups.Remove(item);
            }

            if(size != 0 && sortGroupsListCheckBox.IsChecked == true)
            {
                Sort(this.selectedGroups);
            }
        }
        
        private void removeOneGroupButton_Click(object sender, RoutedEventArgs e)
        {
            System.Collections.IList selectedItems = this.selectedGroupsListView.SelectedItems;
            Item item = null;
            int size = selectedItems.Count;
            
            for (int i = 0; i < size; ++i)
            {
                // This mirrors the add direction, but returned items are always sorted back in, so
                // the available list stays ordered whatever the sort box says.
                item = (Item)selectedItems[0];
                this.availableGroups.Add(item);
                this.selectedGroups.Remove(item);
            }

            if(size != 0)
            {
                Sort(this.availableGroups);
            }

        }
        
        private void removeAllGroupsButton_Click(object sender, RoutedEventArgs e)
        { 
            Item item = null;
            int size = this.selectedGroups.Count;

            for(int i = 0; i < size;  ++i)
            {
                item = this.selectedGroups[0];
                this.availableGroups.Add(item);
                this.selectedGroups.Remove(item);
            }
            if(size != 0)
            {
                Sort(this.availableGroups);
            }
        }

        private void sortGroupsListCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking restores no earlier order; it only stops later sorts.
            if(sortGroupsListCheckBox.IsChecked == true)
            {
                Sort(this.selectedGroups);
            }
        }
        
        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            // The position is recomputed once content has rendered, because ActualWidth and
            // ActualHeight may still be zero when MakeVisible first runs.
            SetPosition();
        }

        #endregion

    }
}
