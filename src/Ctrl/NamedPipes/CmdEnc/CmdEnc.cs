/*
 * Encodes commands into a 1024-byte buffer and passes it to the named pipe's Write. Each command
 * puts a 32-bit header at byte 0, least-significant byte first, with the command id in the top
 * byte and flag bits at the bottom. Some commands add an address and data word, a device name, a
 * data word or a file name after the header. The same buffer is reused by every call, so bytes a
 * command does not write keep what an earlier command left there.
 */
using System;

namespace LogStormStudio.Ctrl.NamedPipes.CmdEnc
{
	public class CmdEnc
	{
		private const char CMD_EXIT_APP = (char)0x01;
		private const char CMD_SCAN_DEV = (char)0x02;
		private const char CMD_CONNECT_DEV = (char)0x03;
		private const char CMD_START = (char)0x04;
		private const char CMD_STOP = (char)0x05;
		private const char CMD_MMR_ACCESS = (char)0x06;
		private const char CMD_LOAD_PRJ_FILE = (char)0x07;
		private const char CMD_GET_STATE = (char)0x0A;
		private const char CMD_WAIT_APP_MUTEX = (char)0x0E;
		private const char CMD_SET_DEBUG_MODE = (char)0xF0;

		private NamedPipes _np;
		private byte[] Cmd = new byte[1024];
		/// <summary>
		/// Read once when the encoder is constructed, so the application's main window must already
		/// be a MainWnd by then.
		/// </summary>
		private MainWnd mw = (MainWnd)System.Windows.Application.Current.MainWindow;

		public CmdEnc(ref NamedPipes np)
		{
			_np = np;
		}

		/// <summary>
		/// Writes Data least-significant byte first; 0x07000001 at BytePos 0 gives the bytes 01 00
		/// 00 07.
		/// </summary>
		private void UInt32ToFourBytes(ref byte[] buf, uint BytePos, uint Data)
		{
			buf[BytePos + 0] = Convert.ToByte(Data & 0xFF);
			buf[BytePos + 1] = Convert.ToByte((Data >> 8) & 0xFF);
			buf[BytePos + 2] = Convert.ToByte((Data >> 16) & 0xFF);
			buf[BytePos + 3] = Convert.ToByte((Data >> 24) & 0xFF);
		}

		/// <summary>
		/// ASCII encoding gives one byte per character, so str.Length bytes are copied starting at
		/// byte 4, followed by a zero terminator.
		/// </summary>
		private void StringToBytes(ref byte[] buf, uint BytePos, string str)
		{
			System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
			byte[] Name = enc.GetBytes(str);

			memcpy(ref buf, 4, ref Name, 0, str.Length);
			buf[str.Length + 4] = 0;
		}

		private void memcpy(ref byte[] Dst, int DstPos, ref byte[] Src, int SrcPos, int Len)
		{
			for (uint i = 0; i < Len; i++)
			{
				Dst[DstPos + i] = Src[SrcPos + i];
			}
		}

		public void MmrAccess(bool Write, uint Addr, uint Data)
		{
			uint ValueAtDisp = Convert.ToUInt32(CMD_MMR_ACCESS << 24);
			ValueAtDisp |= Convert.ToUInt32(Write ? 1 : 0);
			UInt32ToFourBytes(ref Cmd, 0, ValueAtDisp);
			UInt32ToFourBytes(ref Cmd, 4, Addr);
			UInt32ToFourBytes(ref Cmd, 8, Data);
			_np.Write(Cmd);
		}

		public void LoadPrjFile(string FileName, bool CheckSyntax)
		{
			uint ValueAtDisp = Convert.ToUInt32(CMD_LOAD_PRJ_FILE << 24);
			ValueAtDisp |= (uint)(CheckSyntax ? 1 : 0);
			UInt32ToFourBytes(ref Cmd, 0, ValueAtDisp);
			StringToBytes(ref Cmd, 4, FileName);
			_np.Write(Cmd);
		}

		public void ExitApp()
		{
			UInt32ToFourBytes(ref Cmd, 0, CMD_EXIT_APP << 24);
			_np.Write(Cmd);
		}

		public void Start()
		{
			UInt32ToFourBytes(ref Cmd, 0, CMD_START << 24);
			_np.Write(Cmd);
		}

		public void ScanDev()
		{
			UInt32ToFourBytes(ref Cmd, 0, Convert.ToUInt32(CMD_SCAN_DEV << 24));
			_np.Write(Cmd);
		}

		public void Stop()
		{
			UInt32ToFourBytes(ref Cmd, 0, CMD_STOP << 24);
			_np.Write(Cmd);
		}

		public void ConnectDev(bool Connect, UInt16 Voltage)
		{
			// The header packs id, voltage and flag: Voltage 33 with Connect true gives 0x03000000
			// | 0x210 | 1 = 0x03000211.
			UInt32ToFourBytes(ref Cmd, 0, Convert.ToUInt32((CMD_CONNECT_DEV << 24) | (Voltage << 4) | (Connect ? 1 : 0)));

			// Bytes 4 to 14 carry the first 11 characters of the selected device name;
			// Convert.ToByte throws for a character above 255.
			for (int i = 0; i < 11; i++)
			{
				Cmd[i + 4] = Convert.ToByte(mw.registry.SelectedDevice[i]);
			}

			_np.Write(Cmd);
		}

		public void CmdSetDebugMode(bool disableMmrConfig, bool waitBeforeJob)
		{
			// 0xF0 shifted left by 24 is a negative int, which Convert.ToUInt32 would reject; the
			// byte round trip keeps the same bits as 0xF0000000.
			uint headerMsg = (uint)BitConverter.ToInt32(BitConverter.GetBytes(CMD_SET_DEBUG_MODE << 24), 0);
			uint dataMsg = 0;

			dataMsg |= (uint)(disableMmrConfig ? 0x1 : 0);	//{1, 2}
			dataMsg |= (uint)(waitBeforeJob ? 0x2 : 0);	//{1, 2}

			UInt32ToFourBytes(ref Cmd, 0, headerMsg);
			UInt32ToFourBytes(ref Cmd, 4, dataMsg);
			_np.Write(Cmd);
		}

		public void GetState(bool GetState, bool SetCallback, bool UnsetCallback)
		{
			uint ValueAtDisp = Convert.ToUInt32(CMD_GET_STATE << 24);
			ValueAtDisp |= GetState ? (uint)1 : 0;
			ValueAtDisp |= SetCallback ? (uint)(1 << 1) : 0;
			ValueAtDisp |= UnsetCallback ? (uint)(1 << 2) : 0;
			UInt32ToFourBytes(ref Cmd, 0, ValueAtDisp);
			_np.Write(Cmd);
		}

		public void WaitAppMutex()
		{
			UInt32ToFourBytes(ref Cmd, 0, (uint)CMD_WAIT_APP_MUTEX << 24);
			_np.Write(Cmd);
		}
	}
}
