/*
 * Turns a comma-separated text such as "0,3,7-5" into a 20-entry bool array in which each listed
 * index, or each index of an inclusive range, is set true. Make stores the text, clears the array
 * and then parses it, so the call order matters. Every call returns the same array instance, so a
 * later Make overwrites results a caller still holds. Items that do not convert to an integer, or
 * that fall outside 0 to 19, are skipped without any error.
 */
using System;
using System.Linq;

namespace LogStormStudio.Uc.ConfigGroups
{
    /// <summary>
    /// parse a groups text string
    /// </summary>
    class ParseGroupStr
    {
        /// <summary>
        /// number of bits in a group
        /// </summary>
        private const int N_BITS_IN_GROUP = 20;

        /// <summary>
        /// signals visibility
        /// </summary>
        bool[] probes;

        /// <summary>
        /// string to be parsed
        /// </summary>
        string str;
        

        /// <summary>
        /// constructor
        /// </summary>
        public ParseGroupStr()
        {
            probes = new bool[N_BITS_IN_GROUP];            
        }

        /// <summary>
        /// parse
        /// </summary>
        public bool[] Make(string str)
        {
            this.str = str;
            
            // The array persists between calls, so without clearing it the indices set by a
            // previous text would stay true.
            ClearProbes();
            Parse();
            
            return probes;
        }

        //--------------------------------------------------------------
        /// <summary>
        /// clear all probes selected so far
        /// </summary>
        private void ClearProbes()
        {
            for (int i = 0; i < probes.Length; i++)
                probes[i] = false;
        }

        /// <summary>
        /// parse
        /// </summary>
        private void Parse()
        {
            string[] strs = str.Split(',');
            for(int iStr = 0; iStr < strs.Length; iStr++)
            {
                // Any item containing a dash is treated as a range. A negative single value such
                // as "-3" therefore splits into "" and "3" and is dropped when "" fails to
                // convert.
                if(strs[iStr].Contains('-'))
                {
                    ParseBus(ref strs[iStr]);
                    continue;
                }
                
                ParseBit(ref strs[iStr]);
            }
        }

        /// <summary>
        /// parse a bus
        /// </summary>
        private void ParseBus(ref string str)
        {
            string[] strs = str.Split('-');
            
            int iMSB = 0;
            try
            {
                iMSB = Convert.ToInt32(strs[0]);
            }
            catch
            {
                // A non-numeric bound, as in "a-3", discards the whole item.
                return;
            }

            int iLSB = 0;
            try
            {
                iLSB = Convert.ToInt32(strs[1]);
            }
            catch
            {
                return;
            }
            
            // Both ends are checked before the swap, so "5-25" sets nothing rather than being
            // clamped to 19.
            if (iLSB < 0 || iLSB > N_BITS_IN_GROUP -1)
                return;
            if (iMSB < 0 || iMSB > N_BITS_IN_GROUP -1)
                return;
            
            //swap if msb < lsb
            if(iLSB > iMSB)
            {
                int tmp = iLSB;
                iLSB = iMSB;
                iMSB = tmp;
            }

            // The range is inclusive after the swap: "7-5" becomes 5 to 7 and sets indices 5, 6
            // and 7.
            for (int i = iLSB; i <= iMSB; i++)
            {
                probes[i] = true;
            }
        }

        /// <summary>
        /// parse a bit
        /// </summary>
        private void ParseBit(ref string str)
        {
            int i = 0;
            try
            {
                i = Convert.ToInt32(str);
            }
            catch
            {
                return;
            }

            // The valid range is 0 to 19; "20" is ignored.
            if (i < 0 || i > N_BITS_IN_GROUP - 1)
                return;

            probes[i] = true;
        }
    }
}
