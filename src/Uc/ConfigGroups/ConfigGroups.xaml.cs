/*
 * Edits the list of probe groups in a working copy. When the control becomes visible, it copies
 * the store's groups into groupListTmp, adds a trailing empty row and binds the list view to it.
 * When it is hidden, it writes the non-empty rows back to the store, but only if Done was pressed.
 * Probe labels toggle flags on the selected group and rebuild its probe string, while typed probe
 * strings are parsed back into flags. Editing the trailing empty row appends a fresh one.
 * ColorConverter maps a bool to a green or gray brush.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Data;
using System.Linq;

using LogStormStudio.Ctrl.Configuration;

namespace LogStormStudio.Uc.ConfigGroups 
{
	/// <summary>
	/// Interaction logic for ConfigGroups.xaml
	/// </summary>
	public partial class ConfigGroups : UserControl
	{
        private MainWnd mw;
        /// <summary>
        /// The store's own list; it is cleared and refilled in place on commit.
        /// </summary>
        GroupList groupList;
        /// <summary>
        /// Working copy bound to the list view; all edits go here until commit.
        /// </summary>
        GroupList groupListTmp;
        /// <summary>
        /// Set by the Done button and read when the control is hidden. Closing any other way leaves
        /// it false, so the edits are discarded.
        /// </summary>
        public bool done;

		public ConfigGroups()
		{
			this.InitializeComponent();
            groupListTmp = new GroupList();
		}

        private void doneButton_Click(object sender, RoutedEventArgs e)
        {
            // Set before closing so that the commit on hide sees it.
            done = true;
            CloseWindow(sender, e);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow(sender, e);
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            // Walks up the visual tree from the clicked element to the hosting window and closes
            // it.
            DependencyObject obj = (DependencyObject)sender;
            while (obj != null && !(obj is ConfigGroupsWnd))
                obj = System.Windows.Media.VisualTreeHelper.GetParent(obj);

            ((ConfigGroupsWnd)obj).Close();
        }

        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Becoming visible reloads the working copy from the store; becoming hidden commits it
            // if Done was pressed.
            if (this.IsVisible)
            {
                InitGroupList();
            }
            else
            {
                UpdateGroupList();
            }
        }

        private void AddEmptyGroup()
        {
            groupListTmp.Add(new Group());
            ParseGroupStr parseGroupStr = new ParseGroupStr();
            // Probes is set by parsing an empty string, so the new row has a probe flag array
            // before any probe is toggled.
            groupListTmp[groupListTmp.Count - 1].Probes = parseGroupStr.Make("");
        }

        private void InitGroupList()
        {
            // Get groups from store and make temporary working copy for editor
            // The copy is used in the view
            mw = ((MainWnd)Application.Current.MainWindow);
            groupList = mw.configStore.groupList;
            groupListTmp.Clear();
            for (int i = 0; i < groupList.Count; i++)
            {
                // Each group is rebuilt from its fields and a copy of its probes rather than
                // shared, so edits in the view do not reach the store until commit.
                groupListTmp.Add(new Group(groupList[i].Name, groupList[i].ProbesStr, (bool[])groupList[i].Probes.Clone(), groupList[i].Format));
            }
            // The trailing empty row gives the user a place to enter a new group.
            AddEmptyGroup();
            groupListView.DataContext = groupListTmp;
            // Selecting row 0 raises SelectionChanged, which points the probe panel at that row.
            groupListView.SelectedIndex = 0;
            // Reset so that a Done from an earlier session does not commit this session's edits.
            done = false;
        }

        private void UpdateGroupList()
        {
            // When done is true: update the store from the temporary working copy
            if (done == true)
            {
                // The store is rebuilt from scratch. Rows with an empty name or an empty probe
                // string are dropped, which removes the trailing empty row.
                groupList.Clear();
                for (int i = 0; i < groupListTmp.Count; i++)
                {
                    if (groupListTmp[i].Name != "" && groupListTmp[i].ProbesStr != "")
                    {
                        // The Probes array is handed over without cloning; InitGroupList clones it
                        // again before the next edit session.
                        groupList.Add(new Group(groupListTmp[i].Name, groupListTmp[i].ProbesStr, groupListTmp[i].Probes, groupListTmp[i].Format));
                    }
                }
            }
        }

        private void groupListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The probe panel binds to the selected Group, so the probe labels and ProbeClicked
            // act on that row.
            if (groupListView.Items.Count != 0)
                probesGroupBox.DataContext = groupListView.SelectedItem;
        }

        private void groupListView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click on a TextBox inside a row does not by itself select that row. This finds the
            // row's ListViewItem and selects the matching item, so the probe panel follows the row
            // being typed in.
            if (!(e.OriginalSource is TextBox))
                return;

            ListView listView = (ListView)sender;
            TextBox textBox = (TextBox)e.OriginalSource;
            DependencyObject obj = textBox;

            while (obj != null && !(obj is ListViewItem))
                obj = System.Windows.Media.VisualTreeHelper.GetParent(obj);

            for (int i = 0; i < listView.Items.Count; i++)
            {
                if (listView.Items[i] == ((ListViewItem)obj).Content)
                {
                    listView.SelectedIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// One handler per probe label; each passes its fixed probe index, 0 to 19, to
        /// ProbeClicked.
        /// </summary>
        private void Label_P0_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(0);
        }
        private void Label_P1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(1);
        }
        private void Label_P2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(2);
        }
        private void Label_P3_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(3);
        }
        private void Label_P4_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(4);
        }
        private void Label_P5_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(5);
        }
        private void Label_P6_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(6);
        }
        private void Label_P7_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(7);
        }
        private void Label_P8_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(8);
        }
        private void Label_P9_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(9);
        }
        private void Label_P10_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(10);
        }
        private void Label_P11_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(11);
        }
        private void Label_P12_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(12);
        }
        private void Label_P13_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(13);
        }
        private void Label_P14_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(14);
        }
        private void Label_P15_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(15);
        }
        private void Label_P16_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(16);
        }
        private void Label_P17_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(17);
        }
        private void Label_P18_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(18);
        }
        private void Label_P19_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProbeClicked(19);
        }
        private void ProbeClicked(uint probeNr)
        {
            Group group = (Group)probesGroupBox.DataContext;
            // If the row being edited is the trailing empty one, a new empty row is appended
            // first, so the list still ends with a blank row.
            if (group.Name == "" && group.ProbesStr == "" && groupListView.SelectedIndex == groupListTmp.Count - 1)
            {
                AddEmptyGroup();
            }
            group.Update();
            // Toggles the probe flag. UpdateProbeStr then rebuilds the probe string of the
            // selected row, which is this same group because the panel is bound to the selection.
            group.Probes[(int)probeNr] = !group.Probes[(int)probeNr];
            UpdateProbeStr(group.Probes);
            group.Update();
        }

        private void groupListView_KeyDown(object sender, KeyEventArgs e)
        {
            Group group = (Group)probesGroupBox.DataContext;
            // Same rule as in ProbeClicked: typing into the trailing empty row appends a new blank
            // row.
            if (group.Name == "" && group.ProbesStr == "" && groupListView.SelectedIndex == groupListTmp.Count - 1)
            {
                AddEmptyGroup();
            }
        }

        private void groupListView_KeyUp(object sender, KeyEventArgs e)
        {
            Group group = (Group)probesGroupBox.DataContext;
            ParseGroupStr parseGroupStr = new ParseGroupStr();
            group.Update();
            // After each key, the probe string of the selected row is parsed again, so the probe
            // flags track the typed text.
            group.Probes = parseGroupStr.Make(groupListTmp[groupListView.SelectedIndex].ProbesStr);
            group.Update();
        }

        private void UpdateProbeStr(bool[] probes)
        {
            MakeGroupStr makeGroupStr = new MakeGroupStr();
            groupListTmp[groupListView.SelectedIndex].ProbesStr = makeGroupStr.Make(probes);
        }

        private void AddGroup_Click(object sender, RoutedEventArgs e)
        {
            // With no selection, a blank row is appended at the end; otherwise a blank Group is
            // inserted right after the selected row.
            if (groupListView.SelectedItem == null)
            {
                AddEmptyGroup();
                return;
            }
            groupListTmp.Insert(groupListView.SelectedIndex + 1, new Group());
        }

        private void DeleteGroup_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, index stays at -1: no row is removed and the selection is
            // cleared. Example: three rows with row 1 selected leave two rows, and index 1 then
            // selects the row that followed the deleted one.
            int index = groupListView.SelectedIndex;
            if (groupListView.SelectedItem != null)
            {
                // The last row is protected by its position alone, whatever its contents.
                if (groupListView.SelectedIndex == groupListTmp.Count - 1)
                    return; // do not delete empty last line

                groupListTmp.RemoveAt(index);
            }

            // Keeps at least one row in the view.
            if (groupListTmp.Count == 0)
            {
                groupListTmp.Insert(0, new Group());
            }

            if (index > groupListTmp.Count)
            {
                index = groupListTmp.Count;
            }

            groupListView.SelectedIndex = index;
        }

        private void DeleteAllGroups_Click(object sender, RoutedEventArgs e)
        {
            // Removes every row, the trailing blank included, then leaves a single blank Group
            // built by its default constructor rather than by AddEmptyGroup.
            while (groupListTmp.Count != 0)
            {
                groupListTmp.RemoveAt(0);
            }

            if (groupListTmp.Count == 0) 
            {
                groupListTmp.Insert(0, new Group());
            }
            groupListView.SelectedIndex = 0;
        }

        // Context menu item group delete
        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Find the item that was clicked on
            DependencyObject obj = (DependencyObject)e.OriginalSource;
            while (obj != null && !(obj is ListViewItem))
                obj = System.Windows.Media.VisualTreeHelper.GetParent(obj);

            if (obj == null)
                return;

            // Maps the row container back to the item's index in the view.
            int index = groupListView.ItemContainerGenerator.IndexFromContainer(obj);
            Group group = (Group)groupListView.Items[index];

            // Unlike DeleteGroup_Click, the last row is protected here only when it is empty, so a
            // filled last row can be deleted.
            if (group.Name == "" && group.ProbesStr == "" && index == groupListTmp.Count - 1)
                return; // do not delete empty last line

            groupListTmp.RemoveAt(index);

            if (groupListTmp.Count == 0)
            {
                AddEmptyGroup();
            }

            // Keeps the selection in range: deleting row 3 of four rows leaves three rows and
            // selects row 2.
            if (index > groupListTmp.Count - 1)
            {
                index = groupListTmp.Count - 1;
            }
            groupListView.SelectedIndex = index;
        }
    }

    //
    // Converter for color of grid item
    //

    [ValueConversion(typeof(bool), typeof(Brush))]
    public class ColorConverter : IValueConverter
    {
        /// <summary>
        /// True gives a light green brush and false a light gray one, with a new brush on each
        /// call; a value that is not a bool throws InvalidCastException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool isSelected = (bool)value;
            if (isSelected)
            {
                return new SolidColorBrush(Colors.LightGreen);
            }
            return new SolidColorBrush(Colors.LightGray);
        }

        /// <summary>
        /// Returns null, so no conversion from a brush back to a bool is done.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
