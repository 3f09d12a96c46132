using System;
using System.Collections.Generic;

namespace LogStormStudio.Decoders.SPI
{
    /// <summary>
    /// Hands out names that are unique within one instance, so each instance keeps its own counts.
    /// </summary>
    class SpiGtkWaveVcdNames
    {
        // Add numbers to data names that appear more than once.
        private Dictionary<String, uint> Names = new Dictionary<String, uint>();

        public String Filter(String name)
        {
            String NewName = name;
            uint n = 0;

            if (Names.ContainsKey(name))
            {
                n = Names[name];
                n++;
                Names[name] = n;
            }
            else
            {
                n = 1;
                Names.Add(name, n);
            }

            // Attache a number to a name that already exists
            if (n != 1)
            {
                // The first use of a name returns it unchanged and later uses get a count, e.g.
                // "MOSI", "MOSI_2", "MOSI_3".
                NewName += "_" + n;
            }

            return NewName;
        }
    }
}
