/*
 * Shows one serial line of an SpiTransfer as a hex dump: 16 bytes per row in the data block, with
 * each row's starting byte offset in the address block. SetSerialLines and SetSelectedSerialLine
 * only store values; drawing happens in Redraw, which runs when the DataContext changes or when
 * called directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LogStormStudio.Wnd.SPI
{
	public partial class SpiDataView : UserControl
	{
		List<uint> serialLines;
		int selectedSerialLine;

		public SpiDataView()
		{
			this.InitializeComponent();
		}

		/**
		* Sets serial lines.
		*/
		public void SetSerialLines(List<uint> serialLines)
		{
			this.serialLines = serialLines;
		}

		public void SetSelectedSerialLine(int selectedSerialLine)
		{
			this.selectedSerialLine = selectedSerialLine;
		}

		/// <summary>
		/// Keeps the byte header in step horizontally, and the address column in step vertically,
		/// with the scrolled data view.
		/// </summary>
		private void dataScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			bytesScrollViewer.ScrollToHorizontalOffset(dataScrollViewer.HorizontalOffset);
			addressScrollViewer.ScrollToVerticalOffset(dataScrollViewer.VerticalOffset);
		}

		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			Redraw();
		}

		public void Redraw()
		{
			if (selectedSerialLine < 0)
				return;

			SpiTransfer spiTransfer = (SpiTransfer)this.DataContext;
			if (spiTransfer == null)
				return;

			// Rounds up to whole groups of 8: DataLength 20 gives 3 bytes.
			uint dataLengthBytes = (spiTransfer.DataLength + 7) / 8;
			int capacity = (int)dataLengthBytes * 2 * 3 + ((int)dataLengthBytes / 16) * 4;	//take into account the extra '\n' character counted as 4 characters.

			int nSerialLines = serialLines.Count;

			StringBuilder addrBuilder = new StringBuilder(capacity);
			StringBuilder dataBuilder = new StringBuilder(capacity);

			if (spiTransfer != null)
			{
				for (int bytePos = 0; bytePos < dataLengthBytes; bytePos++)
				{
					//populate the address text block
					if (bytePos % 16 == 0)
					{
						// Row labels are byte offsets in hex, so the second row reads 00000010.
						addrBuilder.AppendFormat("{0:X8}\n", bytePos);

						if (bytePos != 0)
						{
							dataBuilder.Append("\n");
						}
					}

					//populate the data text block
					dataBuilder.AppendFormat("{0:X2} ", spiTransfer.DataValue[selectedSerialLine + (bytePos * nSerialLines)]);
				}

				// An empty transfer still shows one address row, 00000000.
				if (spiTransfer.DataLength == 0)
					addrBuilder.AppendFormat("{0:X8}\n", 0);
			}

			addressTextBlock.Text = addrBuilder.ToString();
			dataTextBlock.Text = dataBuilder.ToString();
		}
	}
}
