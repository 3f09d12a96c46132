/*
 * Reads the probe-group entries of a project file into the main window's config store. Read clears
 * groupList, then pulls lines through ReadSupport, whose static line, field and values hold the
 * line just parsed. It stops when the stream ends, when a section header is read or when a decode
 * fails. Only "Group" entries are decoded, and each one is appended to groupList as a new Group.
 */
using System.IO;
using System.Windows;
using System.Windows.Threading;

using LogStormStudio.Uc.ConfigGroups;

namespace LogStormStudio.Ctrl.PrjFile
{
    class ReadProbeGroups
    {
        MainWnd mainWnd;
        Configuration.ConfigStore configStore;

        public int Read(StreamReader file, ref bool LoadResFile)
        {
            int result = 0;

            mainWnd = (MainWnd)Application.Current.MainWindow;
            configStore = mainWnd.configStore;
            configStore.groupList.Clear();

            bool FirstSection = false;

            // When the loop ends on a section header, that header line has already been consumed
            // from the stream.
            while (file.EndOfStream == false && FirstSection == false && result == 0)
            {
                ReadSupport.ReadLine(file, true);

                if (!ReadSupport.IsEmpty(ReadSupport.line) && !ReadSupport.IsComment(ReadSupport.line) && !ReadSupport.IsSection(ReadSupport.line) && result == 0)
                {
                    result = DecodeFields();
                }

                FirstSection = ReadSupport.IsSection(ReadSupport.line);
            }

            return result;
        }

        int DecodeFields()
        {
            int result = 0;

            switch (ReadSupport.field)
            {
                case "Group":
                    result = RdGroup();
                    break;
                // Unknown field names are skipped without an error.
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Values are positional: name, probe text, then format. Missing trailing values leave the
        /// default-constructor settings, such as binary format. The probe array is always rebuilt
        /// from ProbesStr, and each setter call also marks the project modified.
        /// </summary>
        int RdGroup()
        {
            Configuration.Group group = new Configuration.Group();

            if (ReadSupport.values.Count >= 1)
            {
                group.Name = ReadSupport.values[0].Data;
            }
            if (ReadSupport.values.Count >= 2)
            {
                group.ProbesStr = ReadSupport.values[1].Data;
            }
            if (ReadSupport.values.Count >= 3)
            {
                group.Format = ParseFormat(ReadSupport.values[2].Data);
            }

            ParseGroupStr convert = new ParseGroupStr();
            group.Probes = convert.Make(group.ProbesStr);

            configStore.groupList.Add(group);

            return 0;
        }

        /// <summary>
        /// Any text other than "Bin" or "Int", an empty one included, yields hexadecimal.
        /// </summary>
        uint ParseFormat(string formatStr)
        {
            switch (formatStr)
            {
                case "Bin":
                    return Configuration.Group.FORMAT_BINARY;

                case "Int":
                    return Configuration.Group.FORMAT_INTEGER;

                default:
                    return Configuration.Group.FORMAT_HEXADECIMAL;
            }
        }
    }
}
