using System;
using System.Collections.ObjectModel;

namespace LogStormStudio.Wnd.I2C
{
	/// <summary>
	/// One decoded I2C transfer for display: start type, address, access, stop, notes and the
	/// packed data with its preview text.
	/// </summary>
	public class I2CTransfer
	{
		/// <summary>
		/// Data bytes as stored: 9 bits per byte, the byte followed by its ack bit.
		/// </summary>
		public byte[] DataValue = new byte[1];
		private UInt32 transferNr = 0;
		private String startConditionType = "";
		private Int16 addrValue = 0;
		private Byte addrLength = 0;
		private Boolean accessTypeValid = false;
		private String accessType = "";
		private String stopCondition = "";
		private String notes = "";
		private UInt32 dataLength = 0;
		private String dataPreview = "";

		public UInt32 TransferNr
		{
			get { return transferNr; }
			set { transferNr = value; }
		}

		public String StartConditionType
		{
			get { return startConditionType; }
			set { startConditionType = value; }
		}

		public Int16 AddrValue
		{
			get { return addrValue; }
			set { addrValue = value; }
		}

		public Byte AddrLength
		{
			get { return addrLength; }
			set { addrLength = value; }
		}

		public Boolean AccessTypeValid
		{
			get { return accessTypeValid; }
			set { accessTypeValid = value; }
		}

		public String AccessType
		{
			get { return accessType; }
			set { accessType = value; }
		}

		public String StopCondition
		{
			get { return stopCondition; }
			set { stopCondition = value; }
		}

		public String Notes
		{
			get { return notes; }
			set { notes = value; }
		}

		public UInt32 DataLength
		{
			get { return dataLength; }
			set { dataLength = value; }
		}

		public String DataPreview
		{
			get { return dataPreview; }
			set { dataPreview = value; }
		}
	}

	public class I2CTransfersList : ObservableCollection<I2CTransfer>
	{
	}
}
