using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static LogStormStudio.Wnd.Search.Find;

namespace LogStormStudio.Uc.Result
{
	/// <summary>
	/// Searches a ListView of run or overflow rows for a column value, starting from the selected
	/// row, and selects and scrolls to the first match.
	/// </summary>
	public class FindInRunList
	{
		ListView listView;

		public FindInRunList(ref ListView listView)
		{
			this.listView = listView;
		}

		/// <summary>
		/// Returns 0 on a match and -1 when there is nothing to search, no selection, or no match.
		/// </summary>
		public int Find(String property, String value, FindCfgStruct findCfg)
		{
			int rowNr;
			int offset;

			if (listView.Items.Count == 0)
			{
				return -1;
			}
			offset = listView.SelectedIndex;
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
				// Wrapping up searches from the end back to the selection itself, so the selected
				// row is also checked.
				if (findCfg.WrapAround)
				{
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
				for (rowNr = offset+1; rowNr < listView.Items.Count; rowNr++)
				{
					if (PropertyMatch(rowNr, property, value, findCfg))
					{
						return 0;
					}
				}
				// Wrapping down starts again at row 0 and includes the selected row.
				if (findCfg.WrapAround)
				{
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

		private bool PropertyMatch(int index, String property, String value, FindCfgStruct findCfg)
		{
			String itemsProperty = GetProperty(index, property);

			if ((findCfg.MatchWholeWord == true && itemsProperty == value) ||
				(findCfg.MatchWholeWord == false && itemsProperty.Contains(value)))
			{
				UpdateScrollViewer(index);

				return true;
			}
			return false;
		}

		/// <summary>
		/// property is the column header; an unknown header gives "", which only an empty search
		/// text matches.
		/// </summary>
		private String GetProperty(int index, String property)
		{
			object row = listView.Items[index];

			switch (property)
			{
				case "Line":
					{
						return System.Convert.ToString(row.GetType().GetProperty("LineNr").GetValue(row, null));
					}
				default:
					{
						return "";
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
					childItem childOfChild = FindVisualChild<childItem>(child);

					if (childOfChild != null)
						return childOfChild;
				}
			}
			return null;
		}
	}
}
