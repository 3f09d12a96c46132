/*
 * Finds the next row of a ListView whose sample value matches a search text, starting from the
 * selected row and going up or down, with optional wrap-around. Find works out the selected row's
 * position from sample numbers, then calls PropertyMatch on one row at a time. PropertyMatch
 * renders the row's value through GetProperty and FormatProoperty, and puts the search text into
 * the same binary, decimal or hexadecimal form through FormatValue, before comparing the two. On
 * the first match UpdateScrollViewer selects that row and scrolls to it, and Find returns 0; if
 * nothing matches, Find returns -1. The class keeps only the ListView given to its constructor and
 * a header list that is rebuilt on each search.
 */
using LogStormStudio.Ctrl.Configuration;
using System.Windows.Controls;
using LogStormStudio.Ctrl.OutputFiles;
using static LogStormStudio.Wnd.Search.Find;
using System.Collections.Generic;
using System;
using System.Windows;
using System.Windows.Media;

namespace LogStormStudio.Uc.Result
{
    public class FindInGroupList
    {
        /// <summary>
        /// The list being searched; every row is expected to be a Sample.
        /// </summary>
        ListView listView;
        List<string> listViewHeaders;
        /// <summary>
        /// Keeps the caller's ListView, so each search acts on its current items and selection.
        /// </summary>
        public FindInGroupList(ref ListView listView)
        {
            this.listView=listView;
            listViewHeaders = new List<string>();
            return;
        }

        /// <summary>
        /// Returns 0 when a matching row was found and selected. Returns -1 when nothing matched,
        /// the list is empty, its first row isn't a Sample, or no Sample row is selected.
        /// </summary>
        public int Find(Group group, string value, FindCfgStruct findCfg)
        {
            if (listView.Items.Count == 0)
                return -1;

            Sample firstSearch = listView.Items[0] as Sample;
            if (firstSearch == null)
                return -1;

            Sample selectedSearchLine = listView.SelectedItem as Sample;

            if (selectedSearchLine == null)
                return -1;

            // The selected row's position is its sample number minus the first row's, so rows must
            // be consecutive samples in order; for example, first SampleNr 100 and selected 103
            // give position 3.
            int selectedSearchLineId = (int)(selectedSearchLine.SampleNr - firstSearch.SampleNr);

            if (selectedSearchLineId < 0)
                return -1;

            GetListViewHeaders();

            // Upward search checks the rows above the selection, nearest first, up to the top.
            // With wrap-around it then goes from the last row back down to the selection itself,
            // so the selected row is checked last.
            if (findCfg.SearchUp == true)
            {
                if(selectedSearchLineId > 0)
                {
                    for (int i = selectedSearchLineId - 1; i >= 0; i--)
                    {
                        if (PropertyMatch(i, group, value, findCfg))
                        {
                            return 0;
                        }
                    }
                }
                if(findCfg.WrapAround == true)
                {
                    for (int i = listView.Items.Count - 1; i >= selectedSearchLineId; i--)
                    {
                        if (PropertyMatch(i, group, value, findCfg))
                        {
                            return 0;
                        }
                    }
                }
            }
            else 
            {
                // Downward search mirrors this: it checks the rows below the selection to the end,
                // then with wrap-around goes from row 0 up to and including the selection.
                if (selectedSearchLineId < listView.Items.Count)
                {
                    for (int i = selectedSearchLineId + 1; i < listView.Items.Count; i++)
                    {
                        if (PropertyMatch(i, group, value, findCfg))
                        {
                            return 0;
                        }
                    }
                }
                if(findCfg.WrapAround == true)
                {
                    for (int i = 0; i <= selectedSearchLineId; i++)
                    {
                        if (PropertyMatch(i, group, value, findCfg))
                        {
                            return 0;
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Rebuilds listViewHeaders from the GridView column header texts on every Find; the list's
        /// view must be a GridView.
        /// </summary>
        private void GetListViewHeaders()
        {
            GridView columnView = listView.View as GridView;

            listViewHeaders.Clear();
            for (int c=0; c<columnView.Columns.Count; c++)
                listViewHeaders.Add(columnView.Columns[c].Header.ToString());

            return;
        }

        /// <summary>
        /// A row matches when its rendered value equals the normalised search text (whole word) or
        /// contains it. An empty normalised text, meaning the input could not be parsed, matches
        /// nothing. A match also selects the row and scrolls to it.
        /// </summary>
        private bool PropertyMatch(int index, Group group, string value, FindCfgStruct findCfg)
        {
            string property = GetProperty(index, group);
            string formatedValue = FormatValue(group, value);

            // Example with a 2-digit hex group: row value 0x0A renders as "0A" and input "a"
            // becomes "A", which is padded to "0A", so a whole-word search matches; a partial
            // search for "A" matches as well.
            if (formatedValue != "")
            {
                // && binds tighter than ||, so this means (whole word and equal) or (not whole
                // word and contained). The whole word gets the row's leading zeros first.
                if (findCfg.MatchWholeWord && property == formatedValue.PadLeft(property.Length, '0')
                || findCfg.MatchWholeWord == false && property.Contains(formatedValue))
                {
                    UpdateScrollViewer(index);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the row's Nr property by reflection when the group is named "Nr", and its Value
        /// property otherwise, then renders it in the group's format.
        /// </summary>
        private string GetProperty(int index, Group group)
        {
            Sample sampleLine = listView.Items[index] as Sample;

            object property = null;

            if (group.Name == "Nr")
            {

                property = (sampleLine.GetType().GetProperty("Nr")).GetValue(sampleLine, null);
            }
            else
            {
                property = (sampleLine.GetType().GetProperty("Value")).GetValue(sampleLine, null);
            }
            string propertyStringValue = Convert.ToString(property);

            return FormatProoperty(group, propertyStringValue);
        }

        /// <summary>
        /// Renders a raw row value in the group's format. The digit width comes from
        /// ValueToFiltered.GetNrProbes(group.Probes) and the number from
        /// ValueToFiltered.FilterValue. Any conversion failure yields an empty string, which never
        /// matches.
        /// </summary>
        private string FormatProoperty(Group group, string value)
        {
            uint filteredLength = ValueToFiltered.GetNrProbes(group.Probes);    // a bit unconventional use of "GetNrProbes" but gets the burden

            switch (group.Format)
            {
                case Group.FORMAT_BINARY:
                    try
                    {
                        string unsignedBin = "";
                        UInt32 unsigned = Convert.ToUInt32(value);
                        UInt32 valueAfterFilter = ValueToFiltered.FilterValue(unsigned, group.Probes);

                        // Emits exactly filteredLength low bits, most significant first, keeping
                        // leading zeros and dropping any higher bits; for example, filtered value
                        // 5 with length 4 gives "0101".
                        for (int i = 0; i < filteredLength; i++)
                        {
                            if ((valueAfterFilter) % 2 == 0)
                            {
                                unsignedBin = unsignedBin.Insert(0, "0");
                            }
                            else
                            {
                                unsignedBin = unsignedBin.Insert(0, "1");
                            }
                            valueAfterFilter = (valueAfterFilter) / 2;
                        }
                        return unsignedBin;
                    }
                    catch (System.Exception) { }

                    return "";

                case Group.FORMAT_INTEGER:
                    try
                    {
                        UInt32 valueAfterFilter = ValueToFiltered.FilterValue(Convert.ToUInt32(value), group.Probes);;

                        // Decimal output has no fixed width, so no leading zeros are added.
                        return String.Format("{0}", valueAfterFilter.ToString("D"));
                    }
                    catch (System.Exception) { }

                    return "";

                case Group.FORMAT_HEXADECIMAL:
                    try
                    {
                        string hexBuf = "";
                        // The hex digit count rounds the bit count up: 9 bits give (9+3)/4 = 3
                        // digits, so filtered value 0x1F becomes "01F".
                        uint len = (filteredLength + 3) / 4;//we need to know how many hex digits we need
                        UInt32 unsigned = Convert.ToUInt32(value);
                        UInt32 valueAfterFilter = ValueToFiltered.FilterValue(unsigned, group.Probes);

                        for (int i = 0; i < len; i++)
                        {
                            string buf = String.Format("{0,1:X1}", valueAfterFilter % 16);
                            hexBuf = hexBuf.Insert(0, buf);
                            valueAfterFilter = (valueAfterFilter) / 16;
                        }
                        return hexBuf;
                    }
                    catch (System.Exception) { }

                    return "";

                default:
                    return Convert.ToString(value);
            }
        }

        /// <summary>
        /// Normalises the search text for the group's format. It trims and lower-cases the text,
        /// strips an optional 0b, 0d or 0x prefix, parses it in that base and writes it back
        /// without leading zeros, so it can be compared with the padded row strings. Text that
        /// can't be parsed, or is out of range, gives an empty string.
        /// </summary>
        private string FormatValue(Group group, string value)
        {
            value = value.Trim().ToLower();  // All letters lower case and cut whitespaces

            switch (group.Format)
            {
                case Group.FORMAT_BINARY:
                    try
                    {
                        // The prefix is removed only when something follows it; a bare "0b" is
                        // left as it is and then fails to parse.
                        if(value.Length >2 && value.Substring(0,2) == "0b")
                        {
                            value = value.Substring(2, value.Length-2);                            
                        }

                        string unsignedBin = "";
                        UInt32 unsigned = Convert.ToUInt32(value, 2);

                        while (unsigned != 0)
                        {
                            if ((unsigned) % 2 == 0)
                            {
                                unsignedBin = unsignedBin.Insert(0, "0");
                            }
                            else
                            {
                                unsignedBin = unsignedBin.Insert(0, "1");
                            }
                            unsigned /= 2;
                        }

                        // A zero value leaves the loop with no digits, so it is written as "0".
                        return unsignedBin == "" ? "0" : unsignedBin;
                    }
                    catch (System.Exception) { return ""; }
                    
                case Group.FORMAT_INTEGER:
                    try
                    {
                        if(value.Length >2 && value.Substring(0,2) == "0d")
                        {
                            value = value.Substring(2, value.Length-2);
                        }
                        UInt32 unsigned = Convert.ToUInt32(value, 10);
                        string unsignedDec = String.Format("{0}", unsigned);

                        return unsignedDec;
                    }
                    catch (System.Exception) { return ""; }

                case Group.FORMAT_HEXADECIMAL:
                    try
                    {
                        if(value.Length >2 && value.Substring(0,2) == "0x")
                        {
                            value = value.Substring(2, value.Length-2);
                        }
                        UInt32 unsigned = Convert.ToUInt32(value, 16);
                        // Uppercase hex, to match the X1 digits used for row values, even though
                        // the input was lower-cased.
                        string unsignedHex = String.Format("{0:X}", unsigned);
                        return unsignedHex;
                    }
                    catch (System.Exception) { return ""; }

                default:
                    return Convert.ToString(value);
            }
        }

        /// <summary>
        /// Selects the matched row and scrolls the list's inner ScrollViewer, passing the row index
        /// as the vertical offset.
        /// </summary>
        private void UpdateScrollViewer(int index)
        {
            //update the scroll bars
            listView.SelectedIndex = index;
            ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(listView);
            scrollViewer.ScrollToVerticalOffset(index);
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first descendant of the requested
        /// type, or null when there is none.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
                  where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is childItem)
                    return (childItem)child;

                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);

                    if (childOfChild != null)
                        return childOfChild;
                }
            }

            return null;
        }
 

    }
}
