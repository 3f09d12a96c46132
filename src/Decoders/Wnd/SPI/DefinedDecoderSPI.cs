/*
 * Holds the settings of an SPI decoder: clock probe and sampling edge, serial data lines, bit
 * order, optional slave-select lines with a polarity, an optional idle time and an optional frame
 * size. Every property setter marks the decoder modified. IsSame compares two decoders field by
 * field, and Copy takes over another decoder's settings through those setters.
 */
using System;
using System.Collections.Generic;

namespace LogStormStudio.Decoders.Wnd.SPI
{
    public class DefinedDecoderSPI : DefinedDecoder
    {
        public enum ClockEdges
        {
            Rising,
            Falling
        }

        public enum DecodingOrders
        {
            MSBitFirst,
            LSBitFirst
        }

        public enum Polarity
        {
            ActiveHigh,
            ActiveLow
        }

        public enum IdleTimeTypes
        {
            Samples,
            TimeInNs
        }

        /// <summary>
        /// Probe numbers are plain uint values; nothing here checks them against the number of
        /// probes.
        /// </summary>
        private UInt32 probeNrClock;
        private ClockEdges clockSamplingEdge;
        /// <summary>
        /// Probe numbers of the serial lines; their order matters for IsSame.
        /// </summary>
        private List<UInt32> serialLines = new List<UInt32>();
        private DecodingOrders decodingOrder;
        private bool slaveSelectEnable;
        private List<UInt32> slaveSelectLines = new List<UInt32>();
        private Polarity slaveSelectPolarity;
        /// <summary>
        /// The idle-time and frame-size settings each have an enable flag. The values are kept even
        /// while disabled and still take part in IsSame and Copy.
        /// </summary>
        private bool idleTimeEnable;
        private UInt32 idleTimeValue;
        private IdleTimeTypes idleTimeType;
        private bool frameSizeEnable;
        private UInt32 frameSizeValue;

        public DefinedDecoderSPI()
        {
            // Everything except Type starts at its type's default, with both line lists empty.
            this.Type = (uint)DefinedDecoderTypes.SPI;
        }

        public UInt32 ProbeNrClock
        {
            get { return probeNrClock; }
            // Each setter calls SetModified, so Copy also marks this decoder modified.
            set { probeNrClock = value; SetModified(); }
        }

        public ClockEdges ClockSamplingEdge
        {
            get { return clockSamplingEdge; }
            set { clockSamplingEdge = value; SetModified(); }
        }

        public List<UInt32> SerialLines
        {
            // The getter returns the list itself, so adding or removing entries through it does
            // not call SetModified; only assigning a new list does.
            get { return serialLines; }
            set { serialLines = value; SetModified(); }
        }

        public DecodingOrders DecodingOrder
        {
            get { return decodingOrder; }
            set { decodingOrder = value; SetModified(); }
        }

        public bool SlaveSelectEnable
        {
            get { return slaveSelectEnable; }
            set { slaveSelectEnable = value; SetModified(); }
        }

        public List<UInt32> SlaveSelectLines
        {
            // As with SerialLines, only assigning a new list marks the decoder modified.
            get { return slaveSelectLines; }
            set { slaveSelectLines = value; SetModified(); }
        }

        public Polarity SlaveSelectPolarity
        {
            get { return slaveSelectPolarity; }
            set { slaveSelectPolarity = value; SetModified(); }
        }

        public bool IdleTimeEnable
        {
            get { return idleTimeEnable; }
            set { idleTimeEnable = value; SetModified(); }
        }

        public UInt32 IdleTimeValue
        {
            get { return idleTimeValue; }
            set { idleTimeValue = value; SetModified(); }
        }

        public IdleTimeTypes IdleTimeType
        {
            get { return idleTimeType; }
            set { idleTimeType = value; SetModified(); }
        }

        public bool FrameSizeEnable
        {
            get { return frameSizeEnable; }
            set { frameSizeEnable = value; SetModified(); }
        }

        public UInt32 FrameSizeValue
        {
            get { return frameSizeValue; }
            set { frameSizeValue = value; SetModified(); }
        }

        /// <summary>
        /// Equal only when the base settings, every field and the contents of both line lists
        /// match.
        /// </summary>
        public bool IsSame(DefinedDecoderSPI decoder)
        {
            // The base settings are checked first, so a mismatch there returns before any SPI
            // field is compared.
            if (!base.IsSame(decoder))
                return false;

            if (ProbeNrClock != decoder.ProbeNrClock)
                return false;

            if (ClockSamplingEdge != decoder.ClockSamplingEdge)
                return false;

            // Lists are compared by position, so [1, 2] and [2, 1] differ.
            if (!SameLines(SerialLines, decoder.SerialLines))
                return false;

            if (DecodingOrder != decoder.DecodingOrder)
                return false;

            if (SlaveSelectEnable != decoder.SlaveSelectEnable)
                return false;

            // The slave-select lines are compared even when slave select is disabled.
            if (!SameLines(SlaveSelectLines, decoder.SlaveSelectLines))
                return false;

            if (SlaveSelectPolarity != decoder.SlaveSelectPolarity)
                return false;

            if (IdleTimeEnable != decoder.IdleTimeEnable)
                return false;

            if (IdleTimeValue != decoder.IdleTimeValue)
                return false;

            if (IdleTimeType != decoder.IdleTimeType)
                return false;

            if (FrameSizeEnable != decoder.FrameSizeEnable)
                return false;

            if (FrameSizeValue != decoder.FrameSizeValue)
                return false;

            return true;
        }

        /// <summary>
        /// The line lists are copied, so later changes to one decoder's lists do not reach the
        /// other.
        /// </summary>
        public void Copy(DefinedDecoderSPI decoder)
        {
            // The base part is copied first, then each field through its setter.
            base.Copy(decoder);
            ProbeNrClock = decoder.ProbeNrClock;
            ClockSamplingEdge = decoder.ClockSamplingEdge;
            SerialLines = new List<UInt32>(decoder.SerialLines);
            DecodingOrder = decoder.DecodingOrder;
            SlaveSelectEnable = decoder.SlaveSelectEnable;
            SlaveSelectLines = new List<UInt32>(decoder.SlaveSelectLines);
            SlaveSelectPolarity = decoder.SlaveSelectPolarity;
            IdleTimeEnable = decoder.IdleTimeEnable;
            IdleTimeValue = decoder.IdleTimeValue;
            IdleTimeType = decoder.IdleTimeType;
            FrameSizeEnable = decoder.FrameSizeEnable;
            FrameSizeValue = decoder.FrameSizeValue;
        }

        private bool SameLines(List<UInt32> a, List<UInt32> b)
        {
            // Lists of different lengths are rejected before any element is read.
            if (a.Count != b.Count)
                return false;

            for (int i = 0; i < a.Count; i++)
            {
                if (a[i] != b[i])
                    return false;
            }

            return true;
        }
    }
}
