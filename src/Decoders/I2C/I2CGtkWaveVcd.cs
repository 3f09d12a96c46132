/*
 * Turns a stream of samples into VCD value strings that show an I2C bus decoded. Each StoreSample
 * call takes one sample, extracts SCL and SDA, and steps a state machine through the start,
 * address, read/write, acknowledge, data and stop phases. Phase boundaries and byte values come
 * from two binary files: a transfer file of 20-byte records (start and stop sample offsets, flags,
 * address, data offset and length) and a data file of bit-packed bytes, each with its acknowledge
 * bit. SetInputFiles, SetSclSdaOffset, SetFirstSample and SetPrefixes are set before the first
 * StoreSample, which opens both files on demand, and Close releases them.
 */
using System;
using System.Text;
using System.Windows;
using System.IO;

namespace LogStormStudio.Decoders.I2C {
    class I2CGtkWaveVcd {
        public const uint I2C_WAVE_WIDTH = 40;

        //
        // programvariables connected to I2C model computations
        // 

        string i2cFilePath = "";
        string projectName = "";
        string decoderName = "";

        /// <summary>
        /// Record index into the transfer file, used by MoveToI2cTransferOffset; 0 starts at the
        /// first record.
        /// </summary>
        uint firstSampleNr;

        uint i2cTransferFileIndex = 0;
        uint i2cDataFileIndex = 0;

        /// <summary>
        /// Byte and bit position of SCL and SDA inside each sample, set by SetSclSdaOffset.
        /// </summary>
        uint sclBytePos;
        uint sclBitPos;
        uint sdaBytePos;
        uint sdaBitPos;

        string i2cTransferFileName = "";
        string i2cDataFileName = "";

        FileStream i2cTransferFileStream = null;
        FileStream i2cDataFileStream = null;

        const byte I2C_ADDR_WIDTH = 7;
        const byte I2C_DATA_WIDTH = 8;

        /// <summary>
        /// Two-byte window over the data file, in which each 9-bit record (8 data bits and an
        /// acknowledge bit) may span both bytes. Level counts the valid bytes in the window, and
        /// BitIndex is the bit of byte 0 where the next record starts.
        /// </summary>
        byte[] i2cDataCache = new byte[2];
        int i2cDataCacheLevel = 0;
        int i2cDataCacheBitIndex = 0;

        bool firstSample = true;
        byte lastSCL = 1;
        byte lastSDA = 1;
        byte currentSCL = 0;
        byte currentSDA = 0;

        /// <summary>
        /// The current data byte, its acknowledge bit (set means not acknowledged), and how many
        /// bytes of the current transfer are still unread.
        /// </summary>
        uint i2cData = 0;
        bool i2cAck = false;
        uint i2cDataLength = 0;
        /// <summary>
        /// Counts down the remaining bits of the address or data field on falling SCL edges.
        /// </summary>
        byte bitCounter = 0;

        /// <summary>
        /// Stays true until the first START, so a stop offset met before it is shown as junk.
        /// </summary>
        bool firstTransfer = true;

        I2CTransferInfo i2cTransferInfo = new I2CTransferInfo();
        uint transferNr = 1;

        /// <summary>
        /// Value built for the current sample; WriteVcd and WriteVcdHighZ replace it rather than
        /// append to it, so the last write of a call wins.
        /// </summary>
        string strToVcdFile = "";
        /// <summary>
        /// Set when a transfer ends and the next record is loaded, so the same sample runs through
        /// the state machine again against the new offsets.
        /// </summary>
        bool decodeAgain = false;

        /// <summary>
        /// VCD identifier characters: transferNrPrefixe for the transfer-number signal,
        /// transferPrefixe for the decoded I2C signal.
        /// </summary>
        char transferNrPrefixe = 'T';
        char transferPrefixe = '*';

        /// <summary>
        /// Phases of one transfer; InitialJunk covers the samples before the first START.
        /// </summary>
        enum State {
            Idle = 0, 

            InitialJunk,
            Start,
            Addr,
            RdnWr,
            AddrAck,
            Data,
            DataAck,
            WaitStartOrStop,              
        };
        State state = State.Idle;

        //       
        // preparations
        //

        public void Close() {
            // Either stream may already be null, because both are opened only on demand and
            // ReadNextData closes the data stream at end of file.
            if (i2cDataFileStream != null) {
                i2cDataFileStream.Close();
                i2cDataFileStream = null;
            }

            if (i2cTransferFileStream != null) {
                i2cTransferFileStream.Close();
                i2cTransferFileStream = null;
            }
        }

        /// <summary>
        /// Both file names use the same index; streams that are already open are not reopened by
        /// this call.
        /// </summary>
        public void SetInputFiles(string i2cFilePath, string projectName, string decoderName, uint sampleFileIndex) {

            this.i2cFilePath = i2cFilePath;
            this.projectName = projectName;
            this.decoderName = decoderName;
            this.i2cTransferFileIndex = sampleFileIndex;
            this.i2cDataFileIndex = sampleFileIndex;
        }

        public void SetFirstSample(uint sampleNr) {
            this.firstSampleNr = sampleNr;
        }

        /// <summary>
        /// Offsets count bits from the start of a sample: offset 10 gives byte 1, bit 2.
        /// </summary>
        public void SetSclSdaOffset(uint sclOffset, uint sdaOffset) {

            this.sclBytePos = sclOffset / 8;
            this.sclBitPos = sclOffset % 8;
            this.sdaBytePos = sdaOffset / 8;
            this.sdaBitPos = sdaOffset % 8;
        }

        public void SetPrefixes(char transferNrPrefixe, char transferPrefixe) {

            this.transferNrPrefixe = transferNrPrefixe;
            this.transferPrefixe = transferPrefixe;
        }


        //
        // generate output
        //   

        public int StoreSample(ref byte[] sample, uint offset, ref string strToVcdFile, ref bool timeWritten) {
            // Returns 0 or the error code of a failed open, seek or read. On return, strToVcdFile
            // holds this sample's value lines, or is empty when nothing changes. offset is matched
            // against the current transfer's start and stop offsets.
            int result = 0;
            byte SCL = 0;
            byte SDA = 0;
            bool inStopWaveSection = false;
            bool inStartWaveSection = false;
            bool inResetIdleWaveSection = false;

            // The field collects this call's output, and the parameter of the same name receives
            // it only at the end.
            this.strToVcdFile = "";

            ExtractSclSda(ref sample, ref SCL, ref SDA);

            currentSCL = SCL;
            currentSDA = SDA;

            // The first sample only seeds the previous SCL/SDA levels and loads the first
            // transfer. Both signals start at high impedance, which gives "bZ *\nbZ T" with the
            // default prefixes.
            if (firstSample) {
                lastSCL = currentSCL;
                lastSDA = currentSDA;
                firstSample = false;
                result = GetNextTransferInfoAndData();

                strToVcdFile = "bZ " + Convert.ToChar(transferPrefixe);
                WriteTransferNrIdle(ref strToVcdFile);

                return result;
            }

            // Repeats while a branch has loaded the next transfer and set decodeAgain.
            do {
                decodeAgain = false;

                // At the stop offset of a transfer that carries an error, the rising-edge branches
                // below are skipped, so the sample reaches the abort handling instead of writing a
                // field label.
                inStopWaveSection = (offset == i2cTransferInfo.StopConditionOffset) && (i2cTransferInfo.ErrCode() != 0);

                switch (state) {
                    case State.Idle:
                        // S or Sr opens a transfer, and this sample also writes the next transfer
                        // number.
                        if (offset == i2cTransferInfo.StartConditionOffset) {
                            if (i2cTransferInfo.RepeatedStart()) {
                                WriteVcd("Sr");
                            }
                            else {
                                WriteVcd("S");
                            }
                            inStartWaveSection = true;
                            firstTransfer = false;
                            
                            state = State.Start;

                        } else if (firstTransfer && offset == i2cTransferInfo.StopConditionOffset) {
                            // A stop offset before any START marks junk at the start of the
                            // capture; only the next transfer record is read, with no data, and
                            // the state waits for a START.
                            WriteVcd("???");
                            result = GetNextTransferInfo();

                            state = State.InitialJunk;

                        } else if (offset == i2cTransferInfo.StopConditionOffset && i2cTransferInfo.ErrCode() == 0x01) { // START during line idle, set by decoder
                            // Loading the next transfer and decoding again lets this same sample
                            // be checked against the new start offset.
                            decodeAgain = true;
                            result = GetNextTransferInfoAndData();
                            inResetIdleWaveSection = true;
                            
                            state = State.Idle;
                        }
                        break;

                    case State.InitialJunk:
                        if (offset == i2cTransferInfo.StartConditionOffset) {
                            WriteVcd("S");
                            firstTransfer = false;

                            state = State.Start;
                        }
                        break;

                    case State.Start:

                        // The first SCL fall while SDA is low ends the START; 7 address bits
                        // follow.
                        if (FallingEdgeSCL() && currentSDA == 0) {
                            WriteVcdHighZ();
                            // Counts from 6 down to 0, one step per falling SCL edge, so the
                            // seventh fall moves on to RdnWr.
                            bitCounter = I2C_ADDR_WIDTH - 1;

                            state = State.Addr;

                        } else if (offset == i2cTransferInfo.StopConditionOffset) {
                            if (i2cTransferInfo.ErrCode() == 0x01) {      // START during line idle, set by decoder
                                decodeAgain = true;
                                result = GetNextTransferInfoAndData();
                                inResetIdleWaveSection = true;
                                
                                state = State.Idle;
                                
                            } else if (i2cTransferInfo.ErrCode() == 0x02) { // STOP condition, set by decoder
                                // True only when this transfer's start offset is exactly one past
                                // its stop offset.
                                timeWritten = (i2cTransferInfo.StopConditionOffset + 1) == i2cTransferInfo.StartConditionOffset;
                                WriteVcd("P");
                                
                                state = State.WaitStartOrStop;
                            }                            
                        }
                        break;

                    case State.Addr:
                        if (RisingEdgeSCL() && !inStopWaveSection) {
                            // The label is written once, on the first rising edge, from the
                            // record's 7-bit address; address 0x50 shows as "A=x50".
                            if (bitCounter == I2C_ADDR_WIDTH - 1) {
                                WriteVcd(string.Format("A=x{0:X2}", i2cTransferInfo.Addr7Bit()));
                            }
                        } else if (FallingEdgeSCL()) {
                            if (bitCounter == 0) {
                                WriteVcdHighZ();

                                state = State.RdnWr;                               
                            }
                            bitCounter--;
                        } else if (offset == i2cTransferInfo.StopConditionOffset) {  // Abort transfer during address
                            if (i2cTransferInfo.ErrCode() == 0x01) {      // START during line idle, set by decoder
                                decodeAgain = true;
                                result = GetNextTransferInfoAndData();
                                inResetIdleWaveSection = true;

                                state = State.Idle;

                            } else if (i2cTransferInfo.ErrCode() == 0x02) { // STOP condition, set by decoder
                                WriteVcd("P");

                                state = State.WaitStartOrStop;
                            }
                        }
                        break;

                    case State.RdnWr:
                        if (RisingEdgeSCL() && !inStopWaveSection) {
                            // R or W comes from the record's read flag, not from SDA.
                            WriteVcd(string.Format(i2cTransferInfo.Read() ? "R" : "W"));

                        } else if (FallingEdgeSCL()) {
                            WriteVcdHighZ();

                            state = State.AddrAck;

                        } else if (offset == i2cTransferInfo.StopConditionOffset) {  // Abort transfer during R/nW
                            if (i2cTransferInfo.ErrCode() == 0x01) {      // START during line idle, set by decoder
                                decodeAgain = true;
                                result = GetNextTransferInfoAndData();
                                inResetIdleWaveSection = true;

                                state = State.Idle;

                            } else if (i2cTransferInfo.ErrCode() == 0x02) { // STOP condition, set by decoder
                                WriteVcd("P");

                                state = State.WaitStartOrStop;
                            }
                        }
                        break;

                    case State.AddrAck:
                        if (RisingEdgeSCL() && !inStopWaveSection) {
                            WriteVcd(string.Format(i2cTransferInfo.Ack() ? "A" : "N"));

                            // A transfer with no data bytes, no stop and no error: the next record
                            // is loaded now and the state waits for the next START or STOP.
                            if (i2cTransferInfo.DataLength == 0 && i2cTransferInfo.Stop() == false && i2cTransferInfo.ErrCode() == 0) {
                                // No data field, I'm quite sure it is a START followed by an address field only.
                                GetNextTransferInfoAndData();
                                
                                state = State.WaitStartOrStop;
                            }

                        } else if (FallingEdgeSCL()) {
                            WriteVcdHighZ();
                            // Data bits count from 7 down to 0, so a byte takes eight falling
                            // edges.
                            bitCounter = I2C_DATA_WIDTH - 1;

                            state = State.Data;
                            
                        } else if (offset == i2cTransferInfo.StopConditionOffset) {  // Abort transfer during Addr field Acknowledge
                            if (i2cTransferInfo.ErrCode() == 0x01) {      // START during line idle, set by decoder
                                decodeAgain = true;
                                result = GetNextTransferInfoAndData();
                                inResetIdleWaveSection = true;

                                state = State.Idle;

                            } else if (i2cTransferInfo.ErrCode() == 0x02) { // STOP condition, set by decoder
                                WriteVcd("P");

                                state = State.WaitStartOrStop;
                            }
                        }
                        break;

                    case State.Data:
                        if (RisingEdgeSCL() && !inStopWaveSection) {
                            // At the stop offset of an error-free transfer, a rising edge writes P
                            // instead of the byte label.
                            if (offset == i2cTransferInfo.StopConditionOffset) {
                                WriteVcd("P");

                                state = State.WaitStartOrStop;

                            } else if (bitCounter == I2C_DATA_WIDTH - 1) {
                                // i2cData was fetched when the transfer was loaded or when the
                                // previous acknowledge ended; 0xA5 shows as "D=xA5".
                                WriteVcd(string.Format("D=x{0:X2}", i2cData));
                            }
                        } else if (FallingEdgeSCL()) {
                            if (bitCounter == 0) {
                                WriteVcdHighZ();

                                state = State.DataAck;           
                            }
                            bitCounter--;
                        } else if (offset == i2cTransferInfo.StopConditionOffset) {  // Abort transfer during data field
                            if (i2cTransferInfo.ErrCode() == 0x01) {      // START during line idle, set by decoder
                                decodeAgain = true;
                                result = GetNextTransferInfoAndData();
                                inResetIdleWaveSection = true;

                                state = State.Idle;

                            } else if (i2cTransferInfo.ErrCode() == 0x02) { // STOP condition, set by decoder
                                WriteVcd("P");

                                state = State.WaitStartOrStop;
                            }
                        }
                        break;

                    case State.DataAck:
                        if (RisingEdgeSCL() && !inStopWaveSection) {
                            // A set acknowledge bit means not acknowledged, as in I2C, where SDA
                            // high on the ninth clock is a NACK.
                            WriteVcd(string.Format(i2cAck ? "N" : "A"));                           

                        } else if (FallingEdgeSCL()) {                          
                            WriteVcdHighZ();

                            bitCounter = I2C_DATA_WIDTH - 1;
                            // With no bytes left and a stop offset of zero, the next record is
                            // loaded; otherwise the next byte is read and another data field
                            // begins.
                            if (i2cDataLength == 0 && i2cTransferInfo.StopConditionOffset == 0) {
                                // Begin and End offset are the same, I'm quite sure it is a START and an END only.                               
                                decodeAgain = true;
                                result = GetNextTransferInfoAndData();
                                inResetIdleWaveSection = true;
                                // Idle decoded during Data acknowledge, back to Idle                              
                                WriteVcdHighZ();

                                state = State.Idle;
                                
                            }
                            else {   // Read new byte
                                result = GetNextData();

                                state = State.Data;
                                
                            }
                            // continue wait for RisingEdgeSCL                        
                        } else if ((lastSCL == 1 && currentSCL == 1) && FallingEdgeSDA()) {
                            // START during line Idle, next transfer/I2C-wave section starts

                            decodeAgain = true;
                            // SCL must be high on both this sample and the previous one, so an SDA
                            // change at an SCL edge does not count; decoding again lets Idle match
                            // the new start offset.
                            result = GetNextTransferInfoAndData();
                            inResetIdleWaveSection = true;

                            state = State.Idle;
                            
                        } else if (offset == i2cTransferInfo.StopConditionOffset) {  // Abort transfer during Data acknowledge                            
                            if (i2cTransferInfo.ErrCode() == 0x01) {      // START during line idle, set by decoder
                                decodeAgain = true;
                                result = GetNextTransferInfoAndData();
                                inResetIdleWaveSection = true;

                                state = State.Idle;

                            } else if (i2cTransferInfo.ErrCode() == 0x02) { // STOP condition, set by decoder
                                WriteVcd("P");

                                state = State.WaitStartOrStop;
                            }
                        }
                        break;

                    case State.WaitStartOrStop:
                        // SDA rising while SCL is high is an I2C STOP. The next transfer is loaded
                        // without decoding again, so its start offset is matched on a later
                        // sample.
                        if (currentSCL == 1 && RisingEdgeSDA()) {
                            WriteVcdHighZ();

                            result = GetNextTransferInfoAndData();
                            inResetIdleWaveSection = true;
                            
                            state = State.Idle;

                        } else if (offset == i2cTransferInfo.StartConditionOffset) {
                            // A start offset reached here continues with S or Sr, but no new
                            // transfer number is written.
                            if (i2cTransferInfo.Start()) {                               
                                WriteVcd("S");
                                
                                state = State.Start;

                            } else if (i2cTransferInfo.RepeatedStart()) {                                
                                WriteVcd("Sr");

                                state = State.Start;

                            }

                        } else if (FallingEdgeSCL()) {
                            // While waiting, an SCL fall that matched neither branch above resets
                            // the I2C signal to high impedance.
                            WriteVcdHighZ();
                        }
                        break;
                }

            } while (decodeAgain);

            // Saved only after all passes, so a decode-again pass sees the same edges as the first
            // pass.
            lastSCL = currentSCL;
            lastSDA = currentSDA;

            // Appends the I2C signal identifier: "b01010011" becomes "b01010011 *" with the
            // default prefix.
            if (this.strToVcdFile.Length != 0) {
                this.strToVcdFile = this.strToVcdFile + ' ' + Convert.ToChar(transferPrefixe);
            }

            // A START adds the next transfer-number line; a transfer that ended on this sample
            // adds an idle transfer-number line.
            if (inStartWaveSection) {
                WriteTransferNr(ref this.strToVcdFile);
            }
      
            if (inResetIdleWaveSection) {
                WriteTransferNrIdle(ref this.strToVcdFile);
            }

            strToVcdFile = this.strToVcdFile;

            return result;
        }

        //
        // detect SCL and SDA edges
        //

        bool RisingEdgeSCL() {
            // Edges compare this sample with the previous one, so only a change between
            // consecutive samples counts.
            return ((currentSCL == 1) & (lastSCL == 0));
        }

        bool FallingEdgeSCL() {
            return ((currentSCL == 0) & (lastSCL == 1));
        }


        bool RisingEdgeSDA() {
            return ((currentSDA == 1) & (lastSDA == 0));
        }

        bool FallingEdgeSDA() {
            return ((currentSDA == 0) & (lastSDA == 1));
        }

        //
        // ExtractSclSda.
        //   

        void ExtractSclSda(ref byte[] sample, ref byte SCL, ref byte SDA) {

            // Each line is reduced to 0 or 1 by masking its bit.
            SCL = ((sample[sclBytePos] & (1 << (byte)sclBitPos)) == 0) ? (byte)0 : (byte)1;
            SDA = ((sample[sdaBytePos] & (1 << (byte)sdaBitPos)) == 0) ? (byte)0 : (byte)1;
        }

        //
        // get new data.
        //

        int GetNextTransferInfoAndData() {
            // The data byte is fetched only when the transfer record was read.
            int result;

            result = GetNextTransferInfo();
            if (result == 0) {
                result = GetNextData();
            }
            return result;
        }

        /// <summary>
        /// On first use, opens the transfer file and seeks to the first record. It then reads one
        /// record and empties the data bit window, so the next data read starts at bit 0 of the
        /// next unread byte.
        /// </summary>
        int GetNextTransferInfo() {
            int result = 0;

            if (i2cTransferFileStream == null) {
                if ((result = OpenI2cTransferFile()) != 0 || (result = MoveToI2cTransferOffset()) != 0) {
                    return result;
                }
            }

            if ((result = ReadNextTransferInfo()) != 0) {
                return result;
            }
            i2cDataLength = i2cTransferInfo.DataLength;

            i2cDataCacheLevel = 0;
            i2cDataCacheBitIndex = 0;

            return result;
        }

        /// <summary>
        /// Gives, for example, i2cFilePath\Prj_0_Dec_i2ct.bin for project Prj, index 0 and decoder
        /// Dec.
        /// </summary>
        void MakeI2cTransferFileName() {
            i2cTransferFileName = i2cFilePath + "\\" + projectName + "_" + i2cTransferFileIndex.ToString(); // file name starts with 0
            i2cTransferFileName = i2cTransferFileName + "_" + decoderName;
            i2cTransferFileName = i2cTransferFileName + "_i2ct.bin";
        }

        /// <summary>
        /// A failure is shown to the user in a message box as well as returned as a code.
        /// </summary>
        int OpenI2cTransferFile() {
            MakeI2cTransferFileName();

            try {
                i2cTransferFileStream = new FileStream(i2cTransferFileName, FileMode.Open, FileAccess.Read);
            }
            catch (Exception e) {
                string str = "Failed to open the I2C transfers file.";
                str = str + "\n\n" + e.Message;
                MessageBox.Show(str, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return ReturnCodes.FILE_I2C_TRANSFER_OPEN_ERROR;
            }
            return (0);
        }

        int MoveToI2cTransferOffset() {
            int result = 0;

            // Record 0 needs no seek; otherwise each step is one 20-byte record, so 3 seeks to
            // byte 60.
            if (firstSampleNr == 0) {
                return result;
            }

            try {
                uint offset = firstSampleNr * 20;
                i2cTransferFileStream.Seek(offset, SeekOrigin.Begin);
            }
            catch (Exception) {
                result = ReturnCodes.FILE_I2C_TRANSFER_OFFSET_ERROR;
            }
            return result;
        }

        /// <summary>
        /// Any exception from the read or from DecodeBytes becomes the transfer read error code.
        /// </summary>
        int ReadNextTransferInfo() {
            int result = 0;

            byte[] bytes = new byte[20];

            try {
                i2cTransferFileStream.Read(bytes, 0, bytes.Length);
                i2cTransferInfo.DecodeBytes(bytes);
            }
            catch (Exception) {
                result = ReturnCodes.FILE_I2C_TRANSFER_READ_ERROR;
            }
            return result;
        }

        /// <summary>
        /// Returns at once when the transfer has no bytes left. Otherwise it opens and positions
        /// the data file if needed, reads one byte with its acknowledge bit and counts that byte
        /// off.
        /// </summary>
        int GetNextData() {
            int result = 0;

            if (i2cDataLength == 0) {
                return result;
            }

            if (i2cDataFileStream == null) {
                if ((result = OpenI2cDataFile()) != 0 || (result = MoveToI2cDataOffset()) != 0) {
                    return result;
                }
            }

            if ((result = ReadNextData()) != 0) {
                return result;
            }
            i2cDataLength--;

            return result;
        }

        /// <summary>
        /// Same pattern as the transfer file, ending in "_i2cd.bin".
        /// </summary>
        void MakeI2cDataFileName() {
            i2cDataFileName = i2cFilePath + "\\" + projectName + "_" + i2cDataFileIndex.ToString(); // file name starts with 0
            i2cDataFileName = i2cDataFileName + "_" + decoderName;
            i2cDataFileName = i2cDataFileName + "_i2cd.bin";
        }

        int OpenI2cDataFile() {
            MakeI2cDataFileName();

            try {
                i2cDataFileStream = new FileStream(i2cDataFileName, FileMode.Open, FileAccess.Read);
            }
            catch (Exception e) {
                string str = "Failed to open I2C data file.";
                str = str + "\n\n" + e.Message;
                MessageBox.Show(str, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return ReturnCodes.FILE_I2C_DATA_OPEN_ERROR;
            }
            return (0);
        }

        /// <summary>
        /// Seeks to the current transfer's data offset, so a data file reopened after reaching its
        /// end resumes at that transfer's data.
        /// </summary>
        int MoveToI2cDataOffset() {
            int result = 0;

            try {
                uint offset = i2cTransferInfo.DataOffset; // no check against wrong values from I2C transfer file
                i2cDataFileStream.Seek(offset, SeekOrigin.Begin);
                i2cDataCacheLevel = 0;
                i2cDataCacheBitIndex = 0;
            }
            catch (Exception) {
                result = ReturnCodes.FILE_I2C_DATA_OFFSET_ERROR;
            }
            return result;
        }

        /// <summary>
        /// Records are 9 bits packed back to back: 8 data bits start at bit BitIndex of byte 0 and
        /// run on into byte 1, and the acknowledge bit is bit BitIndex of byte 1. With BitIndex 3,
        /// the data is cache[0] &gt;&gt; 3 joined with the low 3 bits of cache[1] moved to the top,
        /// and the acknowledge is bit 3 of cache[1].
        /// </summary>
        int ReadNextData() {
            int result = 0;
            int reads = 0;

            try {
                // An empty window loads two bytes. At level 1, byte 0 already holds the previous
                // byte 1, so only one new byte is loaded.
                if (i2cDataCacheLevel == 0) {
                    reads = i2cDataFileStream.Read(i2cDataCache, 0, 2);
                }
                else if (i2cDataCacheLevel == 1) {  // require bytewise compare in order that the last data byte matches to length inside I2C transfer info
                    reads = i2cDataFileStream.Read(i2cDataCache, 1, 1);
                }
                i2cDataCacheLevel += reads;

                i2cData = (uint)(i2cDataCache[0] >> i2cDataCacheBitIndex | (i2cDataCache[1] << (8 - i2cDataCacheBitIndex))) & 0xFF;
                i2cAck = ((i2cDataCache[1] & (1 << i2cDataCacheBitIndex)) == 0) ? false : true;

                // The record after the one starting at bit 7 begins on a byte boundary, so the
                // window is emptied; eight records use nine bytes in all.
                if (i2cDataCacheBitIndex == 7) {
                    i2cDataCacheLevel = 0;
                    i2cDataCacheBitIndex = 0;
                }
                else {
                    i2cDataCacheLevel = 1;
                    i2cDataCacheBitIndex++;
                    i2cDataCache[0] = i2cDataCache[1];
                }

                // At end of file the stream is closed; the next GetNextData reopens it and seeks
                // to the current transfer's data offset.
                if (i2cDataFileStream.Position == i2cDataFileStream.Length) {
                    i2cDataFileStream.Close();
                    i2cDataFileStream = null;
                }
            }
            catch (Exception) {
                result = -2147151864;
            }
            return result;
        }

        //
        // Computations connected to VCD file format
        //

        int WriteVcd(string text) {
            int result = 0;

            // Replaces, rather than appends to, the pending value for this sample.
            strToVcdFile = StrToAscii(ref text);

            return result;
        }

        int WriteVcdHighZ() {
            int result = 0;

            strToVcdFile = "bZ";

            return result;
        }

        int WriteVcdErr(uint error) {
            int result = 0;
            string text = "E";

            strToVcdFile = StrToAscii(ref text);

            return result;
        }

        /// <summary>
        /// Encodes text as a VCD binary vector of its ASCII codes, 8 bits per character: "S" gives
        /// "b01010011".
        /// </summary>
        string StrToAscii(ref string str) {
            string result = "b";

            byte[] asciiBytes = System.Text.Encoding.ASCII.GetBytes(str);

            uint len;
            len = (uint)asciiBytes.Length;
            uint maxLen = 5;
            if (len > maxLen) {
                len = maxLen;
            }

            for (int i = 0; i < asciiBytes.Length; i++) {
                result += Convert.ToString(asciiBytes[i], 2).PadLeft(8, '0');
            }

            return result;
        }

        //
        // Computations connected to transfer number in the I2C waveform section
        //

        int WriteTransferNr(ref string strToVcdFile) {
            int result = 0;
            string str = "";

            // Post-increment, so the first START writes "b1 T" and the fifth writes "b101 T".
            str = Convert.ToString((long)transferNr++, 2);  // convert to binary string

            strToVcdFile = strToVcdFile + "\n" + "b" + str + " " + transferNrPrefixe; // VCD entry, " " + transferNrPrefixe is workaround in order to make textbox in waveform window to appear
  
            return result;
        }

        int WriteTransferNrIdle(ref string strToVcdFile) {
            int result = 0;

            // Sets the transfer-number signal to high impedance between transfers.
            strToVcdFile = strToVcdFile + "\n" + "bZ " + transferNrPrefixe;  // VCD entry
            
            return result;
        }
    }
}
