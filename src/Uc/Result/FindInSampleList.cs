/*
 * Searches a ListView of Sample rows for the next row whose Nr, Value or Events property matches a
 * search text. The search starts next to the selected row, runs up or down, and can wrap around to
 * the other end. The row index is the selected sample number minus the first sample number, so the
 * rows must hold consecutive sample numbers. On a hit, PropertyMatch selects the row and scrolls
 * to it, and Find returns 0; every other outcome returns -1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LogStormStudio.Ctrl.OutputFiles;
using LogStormStudio.Wnd.Search;
using static LogStormStudio.Wnd.Search.Find;

namespace LogStormStudio.Uc.Result
{
	public class FindInSampleList
	{
		ListView listView;

		public FindInSampleList(ref ListView listView)
		{
			this.listView = listView;
		}

		public int Find(String property, String value, FindCfgStruct findCfg)
		{
			int rowNr;
			int offset;

			if (listView.Items.Count == 0)
			{
				return -1;
			}
			// we don't know what kind of samples we have in listbox, so this check might be necessary
			var firstSample = listView.Items[0] as Sample;
			if (firstSample == null)
			{
				return -1;
			}
			// we don't know what kind of samples we have in listbox, so this check might be necessary
			var selectedSample = listView.SelectedItem as Sample;
			if (selectedSample == null)
			{
				return -1;
			}
			// For example, a first SampleNr of 100 and a selected SampleNr of 103 give offset 3,
			// so a downward search starts at row 4.
			offset = (int)(selectedSample.SampleNr - firstSample.SampleNr);
			if (offset < 0)
			{
				return -1;
			}
			if (findCfg.SearchUp)
			{
				if (offset > 0)
				{
					for (rowNr = offset-1; rowNr >= 0; rowNr--)
					{
						if (PropertyMatch(rowNr, property, value, findCfg))
						{
							return 0;
						}
					}
				}
				if (findCfg.WrapAround)
				{
					// Wrapping upward restarts at the last row and ends at the selected row
					// itself, so the selected row is checked last.
					for (rowNr = listView.Items.Count - 1; rowNr >= offset; rowNr--)
					{
						if (PropertyMatch(rowNr, property, value, findCfg))
						{
							return 0;
						}
					}
				}
			}
			else
			{
				if (offset < listView.Items.Count)
				{
					for (rowNr = offset+1; rowNr < listView.Items.Count; rowNr++)
					{
						if (PropertyMatch(rowNr, property, value, findCfg))
						{
							return 0;
						}
					}
				}
				if (findCfg.WrapAround)
				{
					// Wrapping downward restarts at row 0 and includes the selected row as the
					// final candidate.
					for (rowNr = 0; rowNr <= offset; rowNr++)
					{
						if (PropertyMatch(rowNr, property, value, findCfg))
						{
							return 0;
						}
					}
				}
			}
			return -1;
		}

		private bool PropertyMatch(int index,  String property, String value, FindCfgStruct findCfg)
		{
			String itemsProperty, format_value;

			itemsProperty = GetProperty(index,property);
			format_value = FormatValue(property, value);

			// An empty format_value means the search text was empty, or for Value could not be
			// read as hex, so no row can match.
			if (format_value != "")  // could not convert
			{
				// In whole-word mode a Value search is compared with the list's own form. For
				// example, "0x1a" becomes "1A" and then "0x0001A", which equals the text
				// GetProperty gives for 26. Otherwise a plain substring test is used.
				if ((findCfg.MatchWholeWord == true && itemsProperty == (property == "Value" ? "0x" + format_value.PadLeft(5, '0') : format_value)) ||
					(findCfg.MatchWholeWord == false && itemsProperty.Contains(format_value)))
				{
					UpdateScrollViewer(index);

					return true;
				}
			}
			return false;
		}

		private String GetProperty(int index, String property)
		{
			String value;
			var sample = listView.Items[index] as Sample;
			// Reads the column by name through reflection, so property must name a public property
			// of Sample.
			var obj = sample.GetType().GetProperty(property).GetValue(sample, null);
			switch (property)
			{
				case "Nr": //int
					{
						value = System.Convert.ToString(obj);
						break;
					}
				case "Value": //uint
					{
						try
						{
							uint number = 0;
							number = System.Convert.ToUInt32(obj);
							// This gives at least five uppercase hex digits after "0x". For
							// example, 26 becomes "0x0001A" and 0x123456 stays six digits.
							value = String.Format("0x{0,5:X5}", (number));
						}
						catch (Exception)
						{
							value = "";
						}
						break;
					}
				case "Events": // String
					{
						value = System.Convert.ToString(obj);
						break;
					}
				default:
					{
						value = "";
						break;
					}
			}
			return value;
		}

		private String FormatValue(String property, String value)
		{
			switch (property)
			{
				case "Value":  // uint
					{
						try
						{
							uint number = 0;
							if (value.Length > 2 && value.Substring(0, 2) == "0x")
							{
								value = value.Substring(2, value.Length - 2);
							}
							number = System.Convert.ToUInt32(value, 16);
							// The search text is reduced to plain uppercase hex without leading
							// zeros; whole-word mode adds the list's "0x" and zeros back, so
							// "1A" equals "0x0001A".
							return String.Format("{0:X}", (number));

						}
						catch (Exception)
						{
							return "";
						}
					}
				default:
					{
						return System.Convert.ToString(value);
					}
			}
		}

		private void UpdateScrollViewer(int index)
		{
			listView.SelectedIndex = index;

			ScrollViewer ItemsScrollViewer = FindVisualChild<ScrollViewer>(listView);
			ItemsScrollViewer.ScrollToVerticalOffset(index);
		}

		// Helper method to look for the ScrollViewer
		private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
		{
			// Search immediate children
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(obj, i);

				if (child != null && child is childItem)
					return (childItem)child;

				else
				{
					// The search is depth first: a child's whole subtree is searched before its
					// next sibling, and the first element of the requested type is returned.
					childItem childOfChild = FindVisualChild<childItem>(child);

					if (childOfChild != null)
						return childOfChild;
				}
			}
			return null;
		}
	}
}
