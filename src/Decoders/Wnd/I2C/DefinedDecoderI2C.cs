/*
 * Holds the I2C decoder's settings, namely which probe numbers carry the SCL clock and the SDA
 * data lines; these default to probes 0 and 1. Each setter marks the decoder modified. IsSame and
 * Copy extend the base comparison and copy with both probe numbers.
 */
using System;

namespace LogStormStudio.Decoders.Wnd.I2C
{
    public class DefinedDecoderI2C : DefinedDecoder
    {
        private UInt32 probeNrSCL;
        private UInt32 probeNrSDA = 1;

        public DefinedDecoderI2C()
        {
            this.Type = (uint)DefinedDecoderTypes.I2C;
        }

        public UInt32 ProbeNrSCL
        {
            get { return probeNrSCL; }
            set { probeNrSCL = value; SetModified(); }
        }

        public UInt32 ProbeNrSDA
        {
            get { return probeNrSDA; }
            set { probeNrSDA = value; SetModified(); }
        }

        public bool IsSame(DefinedDecoderI2C decoder)
        {
            if (!base.IsSame(decoder))
                return false;

            if (ProbeNrSCL != decoder.ProbeNrSCL)
                return false;

            if (ProbeNrSDA != decoder.ProbeNrSDA)
                return false;

            return true;
        }

        public void Copy(DefinedDecoderI2C decoder)
        {
            // Assigning through the properties rather than the fields also calls SetModified on
            // this decoder.
            base.Copy(decoder);
            ProbeNrSCL = decoder.ProbeNrSCL;
            ProbeNrSDA = decoder.ProbeNrSDA;
        }
    }
}
