/*
 * Writes the I2C decoder part of a project file as plain text. WriteHeader emits a boxed banner,
 * then WriteData scans every defined decoder and writes one [DecoderI2C] section of key = value
 * lines for each entry whose Type is I2C.
 */
using System;

namespace LogStormStudio.Ctrl.PrjFile {
    class WriteDecoderI2C : WriteSection {
        //
        // Private attributes
        //
        private LogStormStudio.Decoders.Wnd.I2C.DefinedDecoderI2C decoder;


        //
        // User callable functions
        //
        public override void WriteHeader() {
            msg     = "##############################\n";
            msg    += "# I2C Decoders Configuration #\n";
            msg    += "##############################\n";
            msg    += "\n";

            file.Write(msg);
        }

        public override void WriteData() {

            // Entries of other decoder types are skipped, so an empty list or a list without I2C
            // decoders writes nothing after the header.
            for(int i=0; i < configStore.definedDecodersList.Count; i++) {
                // Decoders of type I2C
                if(configStore.definedDecodersList[i].Type == (uint)LogStormStudio.Decoders.Wnd.DefinedDecoderTypes.I2C) {
                    // The Make* methods read this field, so it must be set before they run; each
                    // section is built up in msg and written with one call.
                    decoder = configStore.definedDecodersList[i] as LogStormStudio.Decoders.Wnd.I2C.DefinedDecoderI2C;

                    msg     = "[DecoderI2C]\n";
                    msg    += MakeName();
                    msg    += MakeType();
                    msg    += MakeSclProbeNr();
                    msg    += MakeSdaProbeNr();
                    msg    += "\n";

                    file.Write(msg);
                }
            }
        }

        //
        // Make config file sections
        //
        public string MakeName() {
            // The name goes out in quotes, e.g. a decoder named Bus0 gives Name       = "Bus0"
            // followed by a newline.
            return "Name       = \"" + decoder.Name + "\"\n";
        }

        public string MakeType() {
            string str  = "Type       = ";
            // Type values other than I2C and SPI leave only the key and the newline; called from
            // WriteData, decoder.Type is always I2C here.
            switch(decoder.Type) {
                case (uint)LogStormStudio.Decoders.Wnd.DefinedDecoderTypes.I2C: str += "I2C";   break;
                case (uint)LogStormStudio.Decoders.Wnd.DefinedDecoderTypes.SPI: str += "SPI";   break;
            }
            str += "\n";

            return str;
        }

        public string MakeSclProbeNr() {
            // Probe numbers go out unquoted through ToString, e.g. probe 3 gives ProbeNrSCL = 3.
            return                          "ProbeNrSCL = " + decoder.ProbeNrSCL.ToString() + "\n";
        }

        public string MakeSdaProbeNr() {
            return                          "ProbeNrSDA = " + decoder.ProbeNrSDA.ToString() + "\n";
        }

    }
}
