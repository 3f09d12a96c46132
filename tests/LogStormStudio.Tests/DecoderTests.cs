using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LogStormStudio.Decoders.I2C;
using LogStormStudio.Decoders.SPI;
using LogStormStudio.Decoders.Wnd.SPI;
using LogStormStudio.Wnd.I2C;
using Xunit;

namespace LogStormStudio.Tests
{
    /// <summary>
    /// Synthetic SCL/SDA and SPI captures fed to the sample decoders as I2CDecoder.Run and
    /// SpiDecoder.Run set them up; the decoded files (gaps.md E3) are read back as the views read
    /// them (I2CReadBinFiles) or byte by byte where the reader needs the main window (SPI).
    /// </summary>
    public class DecoderTests : IDisposable
    {
        private const string PROJECT = "proj";
        private const string DECODER = "dec";

        private readonly string dir;
        // The program joins folder and file with '\'; on Linux that stays one file name inside dir.
        private readonly string runDir;

        public DecoderTests()
        {
            dir = Path.Combine(Path.GetTempPath(), "DecoderTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            runDir = Path.Combine(dir, "run");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string FileName(string tail)
        {
            return runDir + "\\" + PROJECT + "_1_" + DECODER + "_" + tail + ".bin";
        }

        // ---------------------------------------------------------------- I2C

        // Bit-banged bus: one list entry per sample, (SCL, SDA).
        private class I2CBus
        {
            public List<(byte scl, byte sda)> Samples = new List<(byte, byte)>();
            private byte scl = 1, sda = 1;

            private void Set(byte newScl, byte newSda) { scl = newScl; sda = newSda; Samples.Add((scl, sda)); }

            public void Idle(int n) { for (int i = 0; i < n; i++) Set(1, 1); }
            public void Start() { Set(1, 0); }
            public void Stop() { Set(0, sda); Set(0, 0); Set(1, 0); Set(1, 1); }
            public void Bit(int b) { Set(0, sda); Set(0, (byte)b); Set(1, (byte)b); Set(0, (byte)b); }
            // 8 bits MSB first, then the ack bit (0 = ACK).
            public void Byte(int value, int ack)
            {
                for (int i = 7; i >= 0; i--) Bit((value >> i) & 1);
                Bit(ack);
            }
        }

        // As I2CDecoder.Run: open both files, Reset, feed every sample, Done, close.
        private void DecodeI2C(I2CBus bus)
        {
            I2CFileTransfer fileTransfer = new I2CFileTransfer();
            I2CFileData fileData = new I2CFileData();
            I2CDecodeSample decodeSample = new I2CDecodeSample(ref fileTransfer, ref fileData);

            fileTransfer.SetDatFileDir(runDir);
            fileTransfer.SetProjectName(PROJECT);
            Assert.Equal(ReturnCodes.NO_ERR, fileTransfer.Open(1, DECODER, "i2ct"));
            fileData.SetDatFileDir(runDir);
            fileData.SetProjectName(PROJECT);
            Assert.Equal(ReturnCodes.NO_ERR, fileData.Open(1, DECODER, "i2cd", 1u));

            decodeSample.Reset();
            uint offset = 0;
            foreach ((byte scl, byte sda) s in bus.Samples)
            {
                decodeSample.AddSample(s.scl, s.sda, offset++);
            }
            decodeSample.Done();
            fileTransfer.Close();
            fileData.Close();
        }

        // As I2CFileCache reads the lines.
        private List<I2CTransfer> ReadI2C()
        {
            List<I2CTransfer> list = new List<I2CTransfer>();
            I2CReadBinFiles read = new I2CReadBinFiles();
            Assert.Equal(0, read.OpenFiles(FileName("i2ct"), FileName("i2cd")));
            long lines = new FileInfo(FileName("i2ct")).Length / 20;
            if (lines > 0)
            {
                read.SetStartEnd(0, lines - 1);
                long lineNr = 0;
                do
                {
                    I2CTransfer t = new I2CTransfer();
                    Assert.Equal(0, read.Read(ref t, ref lineNr));
                    list.Add(t);
                } while (!read.EOF());
            }
            read.CloseFiles();
            return list;
        }

        [Fact]
        public void I2C_WriteAndReadTransfer_DecodedAndReadBack()
        {
            I2CBus bus = new I2CBus();
            bus.Idle(3);
            // write 0x50: A5 3C, stop
            bus.Start(); bus.Byte(0x50 << 1, 0); bus.Byte(0xA5, 0); bus.Byte(0x3C, 0); bus.Stop();
            bus.Idle(3);
            // read 0x50: 42 (NACK), stop
            bus.Start(); bus.Byte((0x50 << 1) | 1, 0); bus.Byte(0x42, 1); bus.Stop();
            bus.Idle(3);

            DecodeI2C(bus);
            List<I2CTransfer> t = ReadI2C();

            Assert.Equal(2, t.Count);
            Assert.Equal(1u, t[0].TransferNr);
            Assert.Equal("Start", t[0].StartConditionType);
            Assert.Equal(0x50, t[0].AddrValue);
            Assert.Equal(7, t[0].AddrLength);
            Assert.True(t[0].AccessTypeValid);
            Assert.Equal("Write", t[0].AccessType);
            Assert.Equal(2u, t[0].DataLength);
            Assert.Equal("A5 3C ", t[0].DataPreview);
            Assert.Equal("Yes", t[0].StopCondition);
            Assert.Equal("", t[0].Notes);

            Assert.Equal(2u, t[1].TransferNr);
            Assert.Equal(0x50, t[1].AddrValue);
            Assert.Equal("Read", t[1].AccessType);
            Assert.Equal(1u, t[1].DataLength);
            Assert.Equal("42 ", t[1].DataPreview);
            Assert.Equal("Yes", t[1].StopCondition);
            Assert.Equal("", t[1].Notes);

            // _i2cd: transfer nr 1, then 9-bit items per transfer, byte-aligned per transfer.
            byte[] data = File.ReadAllBytes(FileName("i2cd"));
            Assert.Equal(new byte[] { 1, 0, 0, 0 }, data[0..4]);
            Assert.Equal(4 + 3 + 2, data.Length);

            // A line past the last record is not read as a transfer.
            I2CReadBinFiles read = new I2CReadBinFiles();
            Assert.Equal(0, read.OpenFiles(FileName("i2ct"), FileName("i2cd")));
            read.SetStartEnd(1, 2);
            I2CTransfer row = new I2CTransfer();
            long lineNr = 0;
            Assert.Equal(0, read.Read(ref row, ref lineNr));
            Assert.NotEqual(0, read.Read(ref row, ref lineNr));
            read.CloseFiles();
        }

        // D10: a START followed directly by a STOP is written as its own record.
        [Fact]
        public void I2C_StartDirectlyFollowedByStop_WritesErrorRecord()
        {
            I2CBus bus = new I2CBus();
            bus.Idle(3);
            bus.Start(); bus.Idle(1);
            bus.Idle(2);
            bus.Start(); bus.Byte(0x21 << 1, 0); bus.Byte(0x01, 0); bus.Stop();
            bus.Idle(2);

            DecodeI2C(bus);
            List<I2CTransfer> t = ReadI2C();

            Assert.Equal(2, t.Count);
            Assert.Equal("Start", t[0].StartConditionType);
            Assert.Equal("Yes", t[0].StopCondition);
            Assert.Equal("Error: Unexpected stop condition.", t[0].Notes);
            Assert.Equal(0u, t[0].DataLength);
            Assert.Equal(0x21, t[1].AddrValue);
            Assert.Equal("01 ", t[1].DataPreview);
            Assert.Equal("", t[1].Notes);

            // The error record's stop is on the sample after its start (start at 3, stop at 4).
            byte[] rec = File.ReadAllBytes(FileName("i2ct"));
            Assert.Equal(3u, BitConverter.ToUInt32(rec, 0));
            Assert.Equal(4u, BitConverter.ToUInt32(rec, 16));
        }

        // D11: the CSV line of a 10-bit-address transfer keeps its last data byte.
        [Fact]
        public void I2C_TenBitAddressCsvLine_KeepsAllDataBytes()
        {
            I2CBus bus = new I2CBus();
            bus.Idle(3);
            // 10-bit address 0x134: prefix 11110 01 + W, then low address byte 0x34, data 11 22
            bus.Start(); bus.Byte(0x79 << 1, 0); bus.Byte(0x34, 0); bus.Byte(0x11, 0); bus.Byte(0x22, 0); bus.Stop();
            bus.Idle(2);

            DecodeI2C(bus);
            I2CTransfer t = ReadI2C()[0];
            string line = "";
            Assert.Equal(0, new I2CExportAsCsvFile().MakeDataString(ref t, ref line));

            Assert.Equal("1,134,10,Write,2,11 22 ,", line);
        }

        // A 10-bit address prefix that is not acknowledged carries no data bytes.
        [Fact]
        public void I2C_TenBitAddressNacked_ReadBackWithoutData()
        {
            I2CBus bus = new I2CBus();
            bus.Idle(3);
            bus.Start(); bus.Byte(0x79 << 1, 1); bus.Stop();
            bus.Idle(2);

            DecodeI2C(bus);
            I2CTransfer t = ReadI2C()[0];

            Assert.Equal(10, t.AddrLength);
            Assert.Equal(0u, t.DataLength);
            Assert.Equal("", t.DataPreview);
            string line = "";
            Assert.Equal(0, new I2CExportAsCsvFile().MakeDataString(ref t, ref line));
            Assert.Equal("1,079,10,Write,0,,", line);
        }

        // SwitchFile moves the decoded data to the next numbered file once, at the next transfer end.
        [Fact]
        public void DataInfo_SwitchFile_SwitchesOnceAtTransferEnd()
        {
            I2CFileData i2cFile = new I2CFileData();
            SpiFileData spiFile = new SpiFileData();
            i2cFile.SetDatFileDir(runDir); i2cFile.SetProjectName(PROJECT);
            spiFile.SetDatFileDir(runDir); spiFile.SetProjectName(PROJECT);
            Assert.Equal(ReturnCodes.NO_ERR, i2cFile.Open(1, DECODER, "i2cd", 1u));
            Assert.Equal(ReturnCodes.NO_ERR, spiFile.Open(1, DECODER, "spid", 1u));
            I2CDataInfo i2c = new I2CDataInfo(ref i2cFile);
            SpiDataInfo spi = new SpiDataInfo(ref spiFile, 1, true);

            i2c.SwitchFile(); spi.SwitchFile();
            for (int i = 0; i < 2; i++) { i2c.TransferDone(); spi.TransferDone(); }
            i2cFile.Close(); spiFile.Close();

            foreach (string tail in new[] { "i2cd", "spid" })
            {
                Assert.True(File.Exists(runDir + "\\" + PROJECT + "_2_" + DECODER + "_" + tail + ".bin"));
                Assert.False(File.Exists(runDir + "\\" + PROJECT + "_3_" + DECODER + "_" + tail + ".bin"));
            }
        }

        // ---------------------------------------------------------------- SPI

        // One entry per sample: clock, serial line bits, slave select bits.
        private class SpiBus
        {
            public List<(bool clk, bool[] data, bool[] ss)> Samples = new List<(bool, bool[], bool[])>();
            public bool[] Ss;
            private bool[] data;

            public SpiBus(int serialLines, int ssLines)
            {
                data = new bool[serialLines];
                Ss = new bool[ssLines];
            }

            public void Sample(bool clk) { Samples.Add((clk, (bool[])data.Clone(), (bool[])Ss.Clone())); }
            public void Idle(int n) { for (int i = 0; i < n; i++) Sample(false); }

            // Frame of n bits, first bit = MSB of each line's value; data set while the clock is
            // low, sampled on the rising edge.
            public void Frame(int n, params int[] values)
            {
                for (int b = n - 1; b >= 0; b--)
                {
                    for (int l = 0; l < data.Length; l++) data[l] = ((values[l] >> b) & 1) != 0;
                    Sample(false); Sample(true); Sample(false);
                }
            }
        }

        private DefinedDecoderSPI SpiDecoderDef(int serialLines)
        {
            DefinedDecoderSPI d = new DefinedDecoderSPI();
            d.Name = DECODER;
            d.ClockSamplingEdge = DefinedDecoderSPI.ClockEdges.Rising;
            d.DecodingOrder = DefinedDecoderSPI.DecodingOrders.MSBitFirst;
            for (uint i = 0; i < serialLines; i++) d.SerialLines.Add(i);
            return d;
        }

        // As SpiDecoder.Run: open both files, Reset, feed every sample, Done, close.
        private void DecodeSpi(DefinedDecoderSPI d, SpiBus bus, Func<SpiFileTransfer, SpiFileData, SpiDecodeSample> make)
        {
            SpiFileTransfer fileTransfer = new SpiFileTransfer();
            SpiFileData fileData = new SpiFileData();
            SpiDecodeSample decodeSample = make(fileTransfer, fileData);

            fileTransfer.SetDatFileDir(runDir);
            fileTransfer.SetProjectName(PROJECT);
            Assert.Equal(ReturnCodes.NO_ERR, fileTransfer.Open(1, DECODER, "spit"));
            fileData.SetDatFileDir(runDir);
            fileData.SetProjectName(PROJECT);
            Assert.Equal(ReturnCodes.NO_ERR, fileData.Open(1, DECODER, "spid", 1u));

            decodeSample.Reset();
            BitArray dataBits = new BitArray(d.SerialLines.Count);
            BitArray ssBits = new BitArray(d.SlaveSelectLines.Count);
            uint offset = 0;
            foreach ((bool clk, bool[] data, bool[] ss) s in bus.Samples)
            {
                // The caller reuses its arrays, as SpiDecoder does.
                for (int i = 0; i < s.data.Length; i++) dataBits[i] = s.data[i];
                for (int i = 0; i < s.ss.Length; i++) ssBits[i] = s.ss[i];
                decodeSample.AddSample(s.clk, ref dataBits, ref ssBits, offset++);
            }
            decodeSample.Done();
            fileTransfer.Close();
            fileData.Close();
        }

        // _spit records: start, data offset, length in bits, end, slave-select mask.
        private List<uint[]> ReadSpiTransfers()
        {
            byte[] b = File.ReadAllBytes(FileName("spit"));
            Assert.Equal(0, b.Length % 20);
            List<uint[]> list = new List<uint[]>();
            for (int r = 0; r < b.Length; r += 20)
            {
                uint[] rec = new uint[5];
                for (int f = 0; f < 5; f++) rec[f] = BitConverter.ToUInt32(b, r + 4 * f);
                list.Add(rec);
            }
            return list;
        }

        [Fact]
        public void Spi_SlaveSelect_TransfersFramedBySelectLines()
        {
            DefinedDecoderSPI d = SpiDecoderDef(2);
            d.SlaveSelectEnable = true;
            d.SlaveSelectLines = new List<uint> { 2, 3 };
            d.SlaveSelectPolarity = DefinedDecoderSPI.Polarity.ActiveLow;

            SpiBus bus = new SpiBus(2, 2);
            bus.Ss[0] = bus.Ss[1] = true;
            bus.Idle(2);
            // select 0: 12 bits, line 0 = A5C, line 1 = 3F1
            bus.Ss[0] = false; bus.Idle(1);
            bus.Frame(12, 0xA5C, 0x3F1);
            bus.Idle(1);
            uint end1 = (uint)bus.Samples.Count;
            bus.Ss[0] = true; bus.Idle(2);
            // select 1: 8 bits, line 0 = 81, line 1 = 7E
            uint start2 = (uint)bus.Samples.Count;
            bus.Ss[1] = false; bus.Idle(1);
            bus.Frame(8, 0x81, 0x7E);
            bus.Ss[1] = true; bus.Idle(2);
            // clocks without a selected slave are no transfer
            bus.Frame(8, 0xFF, 0xFF);
            bus.Idle(1);

            DecodeSpi(d, bus, (ft, fd) => new SpiDecodeSampleUseSlaveSelect(ref d, ref ft, ref fd));
            List<uint[]> t = ReadSpiTransfers();

            Assert.Equal(2, t.Count);
            // start = select edge (sample 2); end = last driving clock edge before deselect
            Assert.Equal(new uint[] { 2, 4, 12, end1 - 2, 1 }, t[0]);
            Assert.Equal(new uint[] { start2, 4 + 2 * 2, 8, start2 + 24, 2 }, t[1]);
            // _spid: transfer nr, then byte j of line i at offset + j*L + i; MSBitFirst
            Assert.Equal(new byte[] { 1, 0, 0, 0, 0xA5, 0x3F, 0xC0, 0x10, 0x81, 0x7E }, File.ReadAllBytes(FileName("spid")));
        }

        // One select line leaves and another enters on a sampling clock edge: the bit closes the
        // first transfer and the second starts on that sample.
        [Fact]
        public void Spi_SlaveSelect_HandOverOnClockEdge_EndsOneTransferAndStartsNext()
        {
            DefinedDecoderSPI d = SpiDecoderDef(1);
            d.SlaveSelectEnable = true;
            d.SlaveSelectLines = new List<uint> { 1, 2 };
            d.SlaveSelectPolarity = DefinedDecoderSPI.Polarity.ActiveLow;

            SpiBus bus = new SpiBus(1, 2);
            bus.Ss[0] = bus.Ss[1] = true;
            bus.Idle(2);
            bus.Ss[0] = false; bus.Idle(1);
            bus.Frame(3, 0x5);
            // sample 12: select 0 off, select 1 on, rising edge with data 1
            bus.Ss[0] = true; bus.Ss[1] = false; bus.Sample(true);
            bus.Frame(8, 0x81);
            bus.Ss[1] = true; bus.Idle(1);

            DecodeSpi(d, bus, (ft, fd) => new SpiDecodeSampleUseSlaveSelect(ref d, ref ft, ref fd));
            List<uint[]> t = ReadSpiTransfers();

            Assert.Equal(2, t.Count);
            Assert.Equal(new uint[] { 2, 4, 4, 12, 1 }, t[0]);
            Assert.Equal(new uint[] { 12, 5, 8, 36, 2 }, t[1]);
            Assert.Equal(new byte[] { 1, 0, 0, 0, 0xB0, 0x81 }, File.ReadAllBytes(FileName("spid")));
        }

        [Fact]
        public void Spi_FrameSize_SplitsContinuousClockIntoFrames()
        {
            DefinedDecoderSPI d = SpiDecoderDef(1);
            d.FrameSizeEnable = true;
            d.FrameSizeValue = 8;
            d.DecodingOrder = DefinedDecoderSPI.DecodingOrders.LSBitFirst;

            SpiBus bus = new SpiBus(1, 0);
            bus.Idle(2);
            bus.Frame(8, 0x0F);
            bus.Frame(8, 0x80);
            bus.Idle(2);

            DecodeSpi(d, bus, (ft, fd) => new SpiDecodeSampleUseFrameSize(ref d, ref ft, ref fd));
            List<uint[]> t = ReadSpiTransfers();

            Assert.Equal(2, t.Count);
            // starts at the first rising edge, ends on the falling edge after the 8th bit
            Assert.Equal(new uint[] { 3, 4, 8, 25, 0 }, t[0]);
            Assert.Equal(new uint[] { 27, 5, 8, 49, 0 }, t[1]);
            // LSBitFirst: the first bit received is bit 0
            Assert.Equal(new byte[] { 1, 0, 0, 0, 0xF0, 0x01 }, File.ReadAllBytes(FileName("spid")));
        }

        [Fact]
        public void Spi_IdleTime_EndsTransferAfterClockPause()
        {
            DefinedDecoderSPI d = SpiDecoderDef(1);
            d.IdleTimeEnable = true;
            d.IdleTimeType = DefinedDecoderSPI.IdleTimeTypes.TimeInNs;
            d.IdleTimeValue = 50;

            SpiBus bus = new SpiBus(1, 0);
            bus.Idle(2);
            bus.Frame(4, 0x9);
            bus.Idle(6);
            bus.Frame(3, 0x5);
            bus.Idle(6);

            // 50 ns at 10 ns per sample: 5 samples without a clock edge end a transfer
            DecodeSpi(d, bus, (ft, fd) => new SpiDecodeSampleUseIdleTime(ref d, ref ft, ref fd, 10));
            List<uint[]> t = ReadSpiTransfers();

            Assert.Equal(2, t.Count);
            Assert.Equal(new uint[] { 3, 4, 4, 13, 0 }, t[0]);
            Assert.Equal(new uint[] { 21, 5, 3, 28, 0 }, t[1]);
            Assert.Equal(new byte[] { 1, 0, 0, 0, 0x90, 0xA0 }, File.ReadAllBytes(FileName("spid")));
        }
    }
}
