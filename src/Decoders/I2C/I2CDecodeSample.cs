/*
 * Decodes an I2C bus from sampled SCL and SDA levels, fed one sample at a time with its offset
 * through AddSample. Only samples where a line changes are processed; each is compared with the
 * previous changed sample to find edges, which drive a state machine through start, seven address
 * bits, read/write bit, ack and eight-bit data bytes with acks until a stop or repeated start.
 * Transfer facts such as start and stop offsets, address, direction and errors go to
 * I2CTransferInfo, and data bits and acks go to I2CDataInfo. Reset readies the decoder for a new
 * capture, and Done is called after the last sample.
 */
namespace LogStormStudio.Decoders.I2C {
    class I2CDecodeSample {
        //
        // Private constants
        //
        private const byte I2C_ADDR_WIDTH   = 7;
        private const byte I2C_DATA_WIDTH   = 8;

        //
        // Private attributes
        //
        private I2CTransferInfo i2cTransferInfo;
        private I2CDataInfo     i2cDataInfo;

        /// <summary>
        /// While true, Idle treats lines that are not both high as leftover state and moves to
        /// InitialJunk instead of reporting errors.
        /// </summary>
        private bool            firstTransfer = true;

        /// <summary>
        /// Set by Reset; the first sample only seeds the last* fields, so no edge is seen against
        /// the zeroed defaults.
        /// </summary>
        private bool            firstSample;
        private byte            lastSCL;
        private byte            lastSDA;
        private uint            lastOffset;

        private byte            currentSCL;
        private byte            currentSDA;
        private uint            currentOffset;

        /// <summary>
        /// Bit position passed to AddAddrBit and AddDataBit; when it reaches 0 the next rising SCL
        /// edge moves on to the following state.
        /// </summary>
        private byte            bitCounter;
        /// <summary>
        /// Set only when an unexpected start aborts a transfer, so the same sample runs again from
        /// Idle and is recorded as a new start.
        /// </summary>
        private bool            decodeAgain;
        private State           state;

        //
        // Constructor
        //
        public I2CDecodeSample(ref I2CFileTransfer i2cFileTransfer, ref I2CFileData i2cFileData) {
            i2cTransferInfo = new I2CTransferInfo(ref i2cFileTransfer);
            i2cDataInfo     = new I2CDataInfo(ref i2cFileData);
            Reset();
        }

        //
        // Public functions
        //
        public int AddSample(byte SCL, byte SDA, uint offset) {
            int rc=0;

            //
            // First time we will not check for changes
            //
            if(firstSample) {
                lastSCL     = SCL;
                lastSDA     = SDA;
                lastOffset  = offset;
                firstSample = false;
                return rc;
            }

            //
            // Skipp if no change ?
            //
            if (SCL == lastSCL && lastSDA == SDA) {
                return rc;
            }

            currentSCL      = SCL;
            currentSDA      = SDA;
            currentOffset   = offset;


            //
            // Always check for stop condition
            //
            if(RisingEdgeSCL()) {
                i2cTransferInfo.StopConditionOffset = currentOffset;
            }

            //
            // Run the state machine
            //
            do {
                decodeAgain = false;

                switch(state) { 
                    //
                    // Idle - look for start or glitch on SDA
                    //
                    case State.Idle:
                        //
                        // Start ?
                        //
                        if(lastSCL == 1 && currentSCL == 1 && FallingEdgeSDA()) {
                            i2cTransferInfo.StartConditionOffset                   = currentOffset;
                            i2cTransferInfo.SetStart();
                            state                                           = State.Start;
                            break;
                        }

                        //
                        // The first transfer we will accept that things are in a strange state. So just drop in and make a proper start/stop
                        //
                        if (firstTransfer && (currentSCL != 1 || currentSDA != 1)) {
                            state       = State.InitialJunk;
                            break;
                        }

                        //
                        // Falling edge SCL while SDA is high -> error
                        //
                        if(currentSDA == 1 && FallingEdgeSCL()) {
                            i2cTransferInfo.SetErrorCode(I2CErrors.I2C_ERR_UNEXPECTED_CLOCK_TRANSITION);
                            break;
                        }

                        break;

                    //
                    // Initial junk - look for start
                    //
                    case State.InitialJunk:
                        //
                        // Falling edge SDA while SCL is high -> start
                        //
                        if (lastSCL == 1 && currentSCL == 1 && FallingEdgeSDA()) {
                            i2cTransferInfo.StartConditionOffset    = currentOffset;
                            i2cTransferInfo.SetStart();
                            state   = State.Start;
                        }
                        break;


                    //
                    // Start -wait for first SCL falling edge
                    //
                    case State.Start:
                        // Falling edge on SCL -> Start transfer
                        if (FallingEdgeSCL()) {
                            bitCounter  = I2C_ADDR_WIDTH - 1;
                            state       = State.Addr;
                        // Rising edge on SDA while SCL is high -> Stop
                        } else if(lastSCL == 1 && currentSCL == 1 && RisingEdgeSDA()) {

                            // A stop right after a start ends the transfer. If it comes one sample
                            // later its offset is used; otherwise the midpoint is used, e.g. a
                            // start at 100 and a stop edge at 110 give 105.
                            if (currentOffset == i2cTransferInfo.StartConditionOffset + 1) {
                                i2cTransferInfo.StopConditionOffset                 = currentOffset;
                            } else {
                                i2cTransferInfo.StopConditionOffset                 = i2cTransferInfo.StartConditionOffset + ((currentOffset - i2cTransferInfo.StartConditionOffset) / 2);
                            }

                            i2cTransferInfo.SetStop();
                            i2cTransferInfo.SetErrorCode(I2CErrors.I2C_ERR_UNEXPECTED_STOP_CONDITION);
                            i2cTransferInfo.TransferDone();
                            i2cDataInfo.TransferDone();
                            state       = State.Idle;
                        }

                        break;

                    //
                    // Fetch addresss
                    //
                    case State.Addr:
                        // Bits are taken on rising SCL edges, MSB first, at positions 6 down to 0
                        // over seven edges.
                        if (RisingEdgeSCL()) {
                            i2cTransferInfo.AddAddrBit(currentSDA, bitCounter);
                            // Rdn/WR next if last bit
                            if (bitCounter == 0) {
                                state = State.RdnWr;
                            }
                            else {
                                bitCounter--;
                            }
                        }
                        // Check for glitches on SDA
                        else {
                            CheckSdaToggleWhenSclHigh();
                        }
                        break;

                    //
                    // Fetch R/Wn
                    //  
                    case State.RdnWr:
                        if (RisingEdgeSCL()) {
                            i2cTransferInfo.SetRdnWr(currentSDA);
                            state = State.AddrAck;
                        }
                        // Check for glitches on SDA
                        else {
                            CheckSdaToggleWhenSclHigh();
                        }
                        break;

                    //
                    // Fetch Addr Ack/Nack
                    //   
                    case State.AddrAck:
                        if (RisingEdgeSCL()) {
                            i2cTransferInfo.SetAck(currentSDA);
                            // Low SDA is an ack and leads to the first data byte; high is a nack,
                            // after which only a stop or a repeated start is expected.
                            if (SDA == 0) {
                                bitCounter = I2C_DATA_WIDTH - 1;
                                state = State.Data;
                            }
                        else {
                                state = State.WaitStartOrStop;
                            }
                        }
                        // Check for glitches on SDA
                        else {
                            CheckSdaToggleWhenSclHigh();
                        }
                        break;

                    //
                    // Fetch Data
                    //   
                    case State.Data:

                        //
                        // SCL high and SDA toggles after the first data bit -> stop or repeated start
                        //
                        if(lastSCL == 1 && currentSCL == 1 && bitCounter == (I2C_DATA_WIDTH-2) && (RisingEdgeSDA() || FallingEdgeSDA())) {
                            if (RisingEdgeSDA()) {
                                i2cTransferInfo.SetStop();
                                state           = State.Idle;
                            }

                            i2cTransferInfo.TransferDone();
                            i2cDataInfo.TransferDone();

                            if(FallingEdgeSDA()) {
                                i2cTransferInfo.TransferDone();
                                i2cTransferInfo.StartConditionOffset                   = currentOffset;
                                i2cTransferInfo.SetRepeatedStart();
                                state                                           = State.Start;
                            }
                        }
                        else if (RisingEdgeSCL()) {
                            // Eight rising edges store bits 7 down to 0, and then the ack bit
                            // follows.
                            i2cDataInfo.AddDataBit(currentSDA, bitCounter);
                            // Ack next if last bit
                            if (bitCounter == 0) {
                                state = State.DataAck;
                            }
                            else {
                                bitCounter--;
                            }
                        }
                        // Check for glitches on SDA
                        else {
                            CheckSdaToggleWhenSclHigh();
                        }
                        break;

                    //
                    // Fetch Data Ack/Nack
                    //   
                    case State.DataAck:
                        if (RisingEdgeSCL()) {
                            i2cDataInfo.SetAck(currentSDA);
                            // Counted once per byte at its ack bit, whether that bit is an ack or
                            // a nack.
                            i2cTransferInfo.IncrDataCntr();

                            //
                            // Scan for more data, Ack = 0
                            //
                            if (currentSDA == 0) { 
                                bitCounter  = I2C_DATA_WIDTH - 1;
                                state       = State.Data;
                            }
                            else {
                                state = State.WaitStartOrStop;
                            }
                        }
                        // Check for glitches on SDA
                        else {
                            CheckSdaToggleWhenSclHigh();
                        }
                        break;

                    // 
                    // Wait for start (restarter) or stop
                    //
                    case State.WaitStartOrStop:
                        // Only changes with SCL high on both samples count; every other change in
                        // this state is ignored.
                        if(lastSCL == 1 && currentSCL == 1) {
                            // Rising edge SDA while SCL is high -> stop
                            if (RisingEdgeSDA()) {
                                i2cTransferInfo.SetStop();
                                i2cTransferInfo.TransferDone();
                                i2cDataInfo.TransferDone();
                                state           = State.Idle;
                            }
                            // Falling edge SDA while SCL is high -> repeated Start
                            else if(FallingEdgeSDA()) {
                                i2cTransferInfo.TransferDone();
                                i2cDataInfo.TransferDone();
                                i2cTransferInfo.StartConditionOffset                   = currentOffset;
                                i2cTransferInfo.SetRepeatedStart();
                                state                                           = State.Start;
                            }

                        }
                        break;

                    default:
                        break;
                }

            } while (decodeAgain);

            // The current levels become the reference for edge detection on the next changed
            // sample.
            lastSCL = currentSCL;
            lastSDA = currentSDA;
            lastOffset = currentOffset;

            return rc;
        }

        /// <summary>
        /// Clears both info objects and returns edge tracking and state to Idle, so the next sample
        /// is treated as the first one again.
        /// </summary>
        public void Reset() {
            i2cTransferInfo.Clear();
            i2cDataInfo.Clear();
            firstSample     = true;
            lastSCL         = 0x00;
            lastSDA         = 0x00;
            lastOffset      = 0x00;
            currentSCL      = 0x00;
            currentSDA      = 0x00;
            currentOffset   = 0x00;
            lastOffset      = 0x00;
            state           = State.Idle;
            bitCounter      = 0;
        }
        /// <summary>
        /// Passes the end of input to both info objects; call it after the last AddSample.
        /// </summary>
        public void Done() {
            i2cTransferInfo.Done();
            i2cDataInfo.Done();
        }


        //
        // Private functions
        //
        private bool RisingEdgeSCL() {
            // Levels are expected to be 0 or 1; any other value counts as neither edge.
            return (currentSCL == 1 && lastSCL == 0) ? true : false;
        }

        private bool FallingEdgeSCL() {
            return (currentSCL == 0 && lastSCL == 1) ? true : false;
        }

        private bool RisingEdgeSDA() {
            return (currentSDA == 1 && lastSDA == 0) ? true : false;
        }

        private bool FallingEdgeSDA() {
            return (currentSDA == 0 && lastSDA == 1) ? true : false;
        }

        //
        // Glitches on SDA when SCL is high is not allowed
        //
        private void CheckSdaToggleWhenSclHigh() {
            if (lastSCL == 1 && currentSCL == 1) {

                if (RisingEdgeSDA()) {
                    i2cTransferInfo.SetErrorCode(I2CErrors.I2C_ERR_UNEXPECTED_STOP_CONDITION);
                    i2cTransferInfo.TransferDone();
                    i2cDataInfo.TransferDone(); ;
                    state = State.Idle;
                    return;
                }


                // For example, SDA going from 1 to 0 with SCL high during the address ends the
                // transfer, and the rerun from Idle sees the same falling edge and records a new
                // start at currentOffset.
                if (FallingEdgeSDA()) {
                    i2cTransferInfo.StopConditionOffset = currentOffset;
                    i2cTransferInfo.SetErrorCode(I2CErrors.I2C_ERR_UNEXPECTED_START_CONDITION);
                    i2cTransferInfo.TransferDone();
                    i2cDataInfo.TransferDone(); 
                    state = State.Idle;
                    decodeAgain=true;
                }

            }
        }

        //
        // Private states
        //
        enum State {
            /// <summary>
            /// Idle is the first member and so the enum's default value.
            /// </summary>
            Idle,
            InitialJunk,
            Start,
            Addr,
            RdnWr,
            AddrAck,
            Data,
            DataAck,
            WaitStartOrStop
        }
    }
}
