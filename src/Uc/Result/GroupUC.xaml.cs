/*
 * Shows the captured samples as a grid with a sample-number column plus one column per configured
 * group. Each group cell shows only the bits of that group's selected probes, formatted as binary,
 * hexadecimal or integer. ConfigureListViewColumns rebuilds the columns from the group list in the
 * main window's configuration store and registers the grid with the find and go-to windows. It
 * runs on construction and after the group dialog finishes. Clicking a row can scroll the main
 * sample list to the same place, and ValueToFiltered does the bit extraction and formatting.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Input;
using LogStormStudio.Ctrl.Configuration;
using LogStormStudio.Ctrl.OutputFiles;

namespace LogStormStudio.Uc.Result
{
    /// <summary>
    /// Interaction logic for GroupUC.xaml
    /// </summary>
    public partial class GroupUC : System.Windows.Controls.UserControl
    {
        private MainWnd mw;
        private GoToLine goToLine;

      public GroupUC()
        {
            InitializeComponent();
            mw = (MainWnd)System.Windows.Application.Current.MainWindow;
            // GoToLine is given the list view by reference, and GoTo below simply delegates to it.
            goToLine = new GoToLine(ref filteredSamplesListView);
            ConfigureListViewColumns();
        }

        /// <summary>
        /// Empties the shared group list in the configuration store; the grid columns stay as they
        /// are until ConfigureListViewColumns runs again.
        /// </summary>
        public void Clear()
        {
            mw.configStore.groupList.Clear();
        }

        private void defineGroupsButton_Click(object sender, RoutedEventArgs e)
        {
            // The group dialog is modal, and the columns are rebuilt only when Done returns true
            // afterwards.
            mw.mainCtrl.configGroupsWnd.ShowDialog();
            if (mw.mainCtrl.configGroupsWnd.Done())
            {
                ConfigureListViewColumns();
            }
        }

        public void ConfigureListViewColumns()
        {
            if (mw == null)
                return;

            GridView gv = filteredSamplesListView.View as GridView;
            // Columns are rebuilt from scratch each time, so removed or renamed groups disappear
            // from the grid.
            gv.Columns.Clear();

            GroupList gl = mw.configStore.groupList;
            // With no groups the grid is left with no columns at all, and the groups display
            // control is cleared rather than invalidated.
            if (gl.Count == 0)
            {
                if ((mw.mainCtrl != null) && (mw.mainCtrl.displayControlGroups != null))
                    mw.mainCtrl.displayControlGroups.Clear(false);
                return;
            }
            else
            {
                if (mw.mainCtrl.displayControlGroups != null)
                    mw.mainCtrl.displayControlGroups.InvalidateNoColumnConfig();
            }

            // Fixed first column showing each item's SampleNr, so group i ends up in grid column i
            // + 1.
            GridViewColumn gvc = new GridViewColumn();
            gvc.Header = "Nr";
            gvc.CellTemplate = new DataTemplate();
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(Label));
            factory.SetBinding(ContentProperty, new Binding("SampleNr"));
            factory.SetValue(PaddingProperty, new Thickness(0));
            factory.SetValue(HorizontalContentAlignmentProperty, HorizontalAlignment.Center);
            factory.SetValue(MinWidthProperty, 60.0);
           
            gvc.CellTemplate.VisualTree = factory;
            gv.Columns.Add(gvc);


            for (int i = 0; i < gl.Count(); i++)
            {
                gvc = new GridViewColumn();
                gvc.Header = gl[i].Name;
                gvc.CellTemplate = new DataTemplate();
                factory = new FrameworkElementFactory(typeof(Label));

                // The binding has no path, so the converter receives the whole Sample item and
                // picks bits out of its Value using this group's probe selection and format in
                // ConvParam.
                Binding b = new Binding();
                b.Converter = new ValueToFiltered();
                b.ConverterParameter = gl[i].ConvParam;
                factory.SetBinding(ContentProperty, b);
                factory.SetValue(PaddingProperty, new Thickness(0));
                factory.SetValue(HorizontalContentAlignmentProperty, HorizontalAlignment.Center);
                factory.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
                factory.SetValue(MinWidthProperty, 60.0);

                gvc.CellTemplate.VisualTree = factory;
                gv.Columns.Add(gvc);
            }

            // Makes this grid the target of the find and go-to windows; the same registration is
            // repeated on every mouse press in the list.
            mw.mainCtrl.findWnd.SetCurrentView(filteredSamplesListView, this);
            mw.mainCtrl.goToWnd.SetCurrentView(this, "Go To Sample", "Sample number:");
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first descendant of the requested
        /// type, checking each child before descending into it, or null when there is none.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
            where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if ((child != null) && (child is childItem))
                {
                    return (childItem)child;
                }
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        private void filteredSamplesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            mw.mainCtrl.findWnd.SetCurrentView(filteredSamplesListView, this);
            mw.mainCtrl.goToWnd.SetCurrentView(this, "Go To Sample", "Sample number:");
        }

        private void filteredSamplesListView_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Syncing happens only when the checkbox is ticked; an indeterminate (null) state
            // counts as unticked.
            if (syncWithSamplesCheckBox.IsChecked != true)
                return;

            Sample s = (Sample)filteredSamplesListView.SelectedItem;
            if (s != null)
            {
                // Offset of the clicked sample from the first sample in the list, then moved back
                // by up to two rows. Example: first sample 100 and clicked 105 gives 5, then 3;
                // clicked 101 gives 1, then 0; clicked 100 stays 0.
                ulong index = s.Nr - ((Sample)filteredSamplesListView.Items[0]).Nr;
                if (index >= 2)
                {
                    index -= 2;
                }
                else if (index >= 1)
                {
                    index -= 1;
                }

                ListView lv = mw.mainCtrl.sampleUC.sampleListView;
                // The offset is applied to the ScrollViewer inside the main sample list, which is
                // found by walking that list's visual tree.
                var scrollViewer = this.FindVisualChild<ScrollViewer>(lv);
                scrollViewer.ScrollToVerticalOffset(index);
            }
        }

        /// <summary>
        /// Returns the zero-based index of the first group whose name matches, or -1 when no group
        /// does.
        /// </summary>
        private int ColumnNrFromProperty(string property)
        {
            int columnNr = -1;

            GroupList gl = mw.configStore.groupList;
            for (int i = 0; i < gl.Count(); i++)
            {
                if (gl[i].Name == property)
                {
                    columnNr = i;
                    break;
                }
            }
            return columnNr;
        }

        public int GoTo(uint lineNr)
        {
            return goToLine.GoTo(lineNr);
        }

        private void filteredSamplesListView_KeyDown(object sender, KeyEventArgs e)
        {
            MainWnd mw = (MainWnd)System.Windows.Application.Current.MainWindow;
            // Ctrl+F opens find and Ctrl+G opens go-to; F3 finds the next match and Shift+F3 the
            // previous one. Other keys are ignored.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.F) //ctrl-F
                {
                    mw.commands.Find();
                    return;
                }
                if (e.Key == Key.G) //ctrl-G
                {
                    mw.commands.GoTo();
                    return;
                }
            }
            else if (e.Key == Key.F3)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    mw.commands.FindPrevious();
                    return;
                }
                mw.commands.FindNext();
            }
        }
    }


    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class ValueToFiltered : IValueConverter
    {
        /// <summary>
        /// Expects a Sample as the value and a ConvParamVal as the parameter. The sample value is
        /// converted to uint and formatted per the group's format; an unknown format gives an empty
        /// string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ConvParamVal par = (ConvParamVal)parameter;

            uint val = System.Convert.ToUInt32(((Sample)value).Value);
            switch (par.format)
            {
                case Group.FORMAT_BINARY:  
                    return MakeBin(val, par.probes, true);
                case Group.FORMAT_HEXADECIMAL:
                    return MakeHex(val, par.probes, true);
                case Group.FORMAT_INTEGER:
                    return MakeInteger(val, par.probes);
            }
            return "";
        }
        
        /// <summary>
        /// Counts the selected probes, which is the number of bits a filtered value can have.
        /// </summary>
        public static uint GetNrProbes(bool[] probes)
        {
            uint nrProbes = 0;
            for (int i = 0; i < probes.Length; i++)
            {
                nrProbes += (uint)(probes[i] ? 1 : 0);
            }
            return nrProbes;
        }

        /// <summary>
        /// Packs the bits of value at the selected probe positions into consecutive low bits,
        /// keeping their order. Example: value 11 (1011b) with probes {true,false,true,true}. Bit 0
        /// (1) becomes bit 0, bit 1 is dropped, bit 2 (0) becomes bit 1 and bit 3 (1) becomes bit
        /// 2, giving 101b = 5.
        /// </summary>
        public static uint FilterValue(uint value, bool[] probes)
        {
            uint filteredValue = 0;
            uint nrProbe = 0;
            for (uint p = 0; p < probes.Length; p++)
            {
                if (value % 2 != 0) //if lsb is set
                {
                    if (probes[p])
                    {
                        filteredValue += (uint)Math.Pow(2, nrProbe);
                    }
                }

                if (probes[p])
                {
                    nrProbe++;
                }
                value /= 2;

                if (value == 0)  //if value is 0, no further checks are needed
                    break;
            }
            return filteredValue;
        }

        /// <summary>
        /// Writes exactly one digit per selected probe, most significant first, so leading zeros
        /// are kept; the example above with three probes gives 0b101. With no selected probes the
        /// result is just the prefix or an empty string.
        /// </summary>
        public static string MakeBin(uint value, bool[] probes, bool addPrefix)
        {
            string sample = "";
            //filter value
            uint nrProbes = GetNrProbes(probes);
            uint holdValue = FilterValue(value, probes);

            for (int i = 0; i < nrProbes; i++) //index nr is equal to probe nr
            {
                if (holdValue % 2 == 0)
                {
                    sample = sample.Insert(0, "0");
                }
                else
                {
                    sample = sample.Insert(0, "1");
                }
                holdValue /= 2;
            }

            if (addPrefix)
                sample = sample.Insert(0, "0b");

            return sample;
        }

        public static string MakeHex(uint value, bool[] probes, bool addPrefix)
        {
            string sample = "";
            uint nrProbes = GetNrProbes(probes);
            // One hex digit per started group of four probes: 3 probes give 1 digit and 5 probes
            // give 2, with leading zeros kept. The example value 5 becomes 0x5.
            uint nrNibbles = (nrProbes + 3) / 4;
            uint holdValue = FilterValue(value, probes);

            for (int i = 0; i < nrNibbles; i++)
            {
                string newChar = String.Format("{0,1:X1}", holdValue % 0x10);
                sample = sample.Insert(0, newChar);
                holdValue /= 0x10;
            }
            if (addPrefix)
                sample = sample.Insert(0, "0x");
            return sample;
        }

        /// <summary>
        /// Decimal form of the filtered value, without padding or prefix.
        /// </summary>
        public static string MakeInteger(uint value, bool[] probes)
        {
            uint holdValue = FilterValue(value, probes);
            return String.Format("{0}", holdValue.ToString("D"));
        }

        /// <summary>
        /// Returns false for any input; the grid cells that use this converter are display-only
        /// Labels.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}
