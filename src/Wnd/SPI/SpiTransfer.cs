/*
 * Data types behind the SPI transfer list. SpiTransfer holds one transfer's number, data length,
 * serial line text, a byte buffer and its preview rows. UniqueListItemObject wraps a string and
 * returns it from ToString, so it displays as plain text. The observable collections let bound WPF
 * lists follow added and removed items.
 */
using System;
using System.Collections.ObjectModel;

namespace LogStormStudio.Wnd.SPI
{
	//
	// UniqueListItemObject
	//
	public class UniqueListItemObject
	{
		private String _text;
		public String Text
		{
			get { return _text; }
			set { _text = value; }
		}

		public UniqueListItemObject(String input)
		{
			Text = input;
		}

		public UniqueListItemObject()
		{
			Text = string.Empty;
		}

		public override String ToString()
		{
			return Text;
		}

	}

	public class DataPreviewList : ObservableCollection<UniqueListItemObject>
	{
	}

	public class SpiTransfer
	{
		/// <summary>
		/// Starts as a one-byte array.
		/// </summary>
		public byte[] DataValue = new byte[1];
		public DataPreviewList dataPreview = new DataPreviewList();
		private String serialLines = "";
		private UInt64 transferNr = 0;
		private UInt32 dataLength = 0;

		public UInt64 TransferNr
		{
			get { return transferNr; }
			set {transferNr = value;}
		}

		public UInt32 DataLength
		{
			get { return dataLength; }
			set { dataLength = value; }
		}

		public DataPreviewList DataPreview
		{
			get { return dataPreview; }
		}

		public String SerialLines
		{
			get { return serialLines; }
			set { serialLines = value; }
		}
	}

	public class SpiTransfersList : ObservableCollection<SpiTransfer>
	{
	}
}
