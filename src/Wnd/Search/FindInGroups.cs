/*
 * Searches the group grid by turning each line of the inherited sample buffer into the text that a
 * chosen group's column would show. Matches therefore follow that group's probe selection and
 * format. PropertyToField picks the group by name and stores its index, so it must run before
 * ExtractField, which reads that index.
 */
using System;
using System.Linq;
using LogStormStudio.Ctrl.Configuration;
using LogStormStudio.Uc.Result;

namespace LogStormStudio.Wnd.Search
{
    class FindInGroups : FindInSamples
    {
        private int columnNr = 0;


        /// <summary>
        /// Returns the group's grid column position, one past its index because grid column 0 holds
        /// the sample number. Returns 0 when no group has that name and leaves columnNr unchanged.
        /// </summary>
        protected override int PropertyToField(ref string property)
        {
            MainWnd mw = (MainWnd)System.Windows.Application.Current.MainWindow;

            for (int i = 0; i < mw.configStore.groupList.Count(); i++)
            {
                if (mw.configStore.groupList[i].Name == property)
                {
                    columnNr = i;
                    return (i + 1);
                }
            }
            return 0;
        }

        protected override string ExtractField(int lineNr)
        {
            string searchLine = new string(buffer, lineNr * (int)LINE_LENGTH, (int)LINE_LENGTH); //get a line

            // A line needs at least two whitespace-separated parts, otherwise the field is empty;
            // the first part is the sample value in hexadecimal.
            string[] strs = searchLine.Split(); //split it in value iu probe string
            if (strs.Count() > 1)
            {
                uint value = Convert.ToUInt32(strs[0], 16);

                MainWnd mw = (MainWnd)System.Windows.Application.Current.MainWindow;
                switch (mw.configStore.groupList[columnNr].Format)
                {
                    case Group.FORMAT_BINARY:
                        return ValueToFiltered.MakeBin(value, mw.configStore.groupList[columnNr].Probes, false);
                    case Group.FORMAT_INTEGER:
                        return ValueToFiltered.MakeInteger(value, mw.configStore.groupList[columnNr].Probes);
                    case Group.FORMAT_HEXADECIMAL:
                    // Unlike the grid, no 0b or 0x prefix is added, and unrecognised formats are
                    // shown as hexadecimal instead of as empty text.
                    default:
                        return ValueToFiltered.MakeHex(value, mw.configStore.groupList[columnNr].Probes, false);
                }
            }
            return "";
        }
    }
}
