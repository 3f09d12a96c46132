/*
 * Checks project file sections by writing a hand-built ConfigStore through section writers that
 * share one StreamWriter, then either feeding the lines back through the static ReadSupport parser
 * into a second store's section readers, or collecting the raw values of one section. The store is
 * made without its constructor, so only logging, debugModes and definedDecodersList exist and
 * every other field is null or zero. ReadSupport keeps the current line, field, values and line
 * number in static members, so each reading loop resets LineNr first and uses the results right
 * after each ReadLine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using LogStormStudio.Ctrl.Configuration;
using LogStormStudio.Ctrl.PrjFile;
using LogStormStudio.Decoders.Wnd;
using LogStormStudio.Decoders.Wnd.I2C;
using LogStormStudio.Decoders.Wnd.SPI;
using LogStormStudio.Uc.ConfigGroups;
using Xunit;

namespace LogStormStudio.Tests
{
    /// <summary>
    /// Project file sections (gaps.md E4) written by the section writers and read back through
    /// ReadSupport and the section readers' DecodeFields, as ReadSections/ReadSection drive them.
    /// Read/Write themselves take the store from Application.Current (WPF), and the Logging,
    /// trigger and group setters mark the project modified through it, so only WPF-free paths
    /// are driven here.
    /// </summary>
    public class ConfigTests : IDisposable
    {
        /// <summary>
        /// A per-instance folder; xUnit builds a new instance for each test, so tests never share
        /// files.
        /// </summary>
        private readonly string dir;

        public ConfigTests()
        {
            dir = Path.Combine(Path.GetTempPath(), "ConfigTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The recursive delete also removes the prj.lsp and lines.lsp files the tests leave
            // behind.
            Directory.Delete(dir, true);
        }

        // The ConfigStore constructor cuts its exe path at a '\' (Windows only): the fields the
        // tested sections use are set here instead.
        private static ConfigStore Store()
        {
            // GetUninitializedObject skips every constructor, so fields not set below stay null or
            // zero; a section that touches any other store field would throw here.
            ConfigStore store = (ConfigStore)RuntimeHelpers.GetUninitializedObject(typeof(ConfigStore));
            store.logging = new Logging();
            store.debugModes = new DebugModes();
            store.definedDecodersList = new DefinedDecodersList();
            return store;
        }

        // As SavePrjFile: one StreamWriter, each section writer's header then data.
        private string Write(ConfigStore store, params WriteSection[] writers)
        {
            // Every call writes the same prj.lsp, so a second Write in one test replaces the first
            // file.
            string path = Path.Combine(dir, "prj.lsp");
            using (StreamWriter file = new StreamWriter(path))
            {
                foreach (WriteSection w in writers)
                {
                    // Header before data, as the readers dispatch on the section line that must
                    // precede its fields.
                    w.configStore = store;
                    w.file = file;
                    w.WriteHeader();
                    w.WriteData();
                }
            }
            return path;
        }

        // As ReadSections dispatches on the header and ReadSection.Read feeds the other lines to
        // DecodeFields; unknown sections are skipped.
        private static void Read(string path, ConfigStore store, Dictionary<string, ReadSection> readers)
        {
            // ReadSupport counts lines from LineNr, so starting at -1 makes the first line read
            // number 0, as the fourth line reading as 3 in the first test shows.
            ReadSupport.LineNr = -1;
            ReadSection reader = null;
            using (StreamReader file = new StreamReader(path))
            {
                while (!file.EndOfStream)
                {
                    ReadSupport.ReadLine(file, true);
                    if (ReadSupport.IsEmpty(ReadSupport.line) || ReadSupport.IsComment(ReadSupport.line))
                        continue;
                    if (ReadSupport.IsSection(ReadSupport.line))
                    {
                        // TryGetValue leaves reader null for a section with no entry, so that
                        // section's field lines fall through the null check below until the next
                        // known header.
                        readers.TryGetValue(ReadSupport.line.Trim('[', ']'), out reader);
                        continue;
                    }
                    if (reader != null)
                    {
                        // DecodeFields works on the line ReadSupport just parsed; 0 is its result
                        // for an accepted line, so any rejected line fails the test.
                        reader.configStore = store;
                        Assert.Equal(0, reader.DecodeFields());
                    }
                }
            }
        }

        /// <summary>
        /// Maps each field of the named section to the raw texts of its values; a field repeated in
        /// the section keeps only its last line, and lines with an empty field, such as comments,
        /// are skipped.
        /// </summary>
        private static Dictionary<string, string[]> Fields(string path, string section)
        {
            Dictionary<string, string[]> fields = new Dictionary<string, string[]>();
            bool inSection = false;
            using (StreamReader file = new StreamReader(path))
            {
                while (!file.EndOfStream)
                {
                    ReadSupport.ReadLine(file, true);
                    if (ReadSupport.IsSection(ReadSupport.line))
                        inSection = ReadSupport.line.Trim('[', ']') == section;
                    else if (inSection && ReadSupport.field != "")
                        fields[ReadSupport.field] = ReadSupport.values.Select(v => v.Data).ToArray();
                }
            }
            return fields;
        }

        [Fact]
        public void ReadSupport_ProjectFileLines_HeaderKeyPlainQuotedAndUnits()
        {
            string path = Path.Combine(dir, "lines.lsp");
            File.WriteAllText(path, "#####\n# Probe Groups #\n\n[ProbeGroupsCfg]\n" +
                "Group = \"Data bus\" \"19-16, 3, 0\" Hex\n  SplitSize     = 4 Ks\nPrjFileVer = 1.25\nGroup = \"\" \"3-0\" Bin\n");
            using (StreamReader file = new StreamReader(path))
            {
                ReadSupport.LineNr = -1;
                ReadSupport.ReadLine(file, false);
                Assert.True(ReadSupport.IsComment(ReadSupport.line));
                Assert.Equal("", ReadSupport.field);
                // These two reads pass the second comment line and reach the empty line.
                ReadSupport.ReadLine(file, false);
                ReadSupport.ReadLine(file, false);
                Assert.True(ReadSupport.IsEmpty(ReadSupport.line));

                ReadSupport.ReadLine(file, false);
                Assert.True(ReadSupport.IsSection(ReadSupport.line));
                Assert.Equal("ProbeGroupsCfg", ReadSupport.line.Trim('[', ']'));
                // Four lines read from LineNr -1 end at 3.
                Assert.Equal(3, ReadSupport.LineNr);

                ReadSupport.ReadLine(file, true);
                Assert.Equal("Group", ReadSupport.field);
                // Quotes keep a value whole with its spaces and commas: three values, the first
                // two marked IsString, the unquoted Hex not.
                Assert.Equal(3, ReadSupport.values.Count);
                Assert.Equal("Data bus", ReadSupport.values[0].Data);
                Assert.True(ReadSupport.values[0].IsString);
                Assert.Equal("19-16, 3, 0", ReadSupport.values[1].Data);
                Assert.Equal("Hex", ReadSupport.values[2].Data);
                Assert.False(ReadSupport.values[2].IsString);

                ReadSupport.ReadLine(file, true);
                // Leading spaces and the padding around the equals sign are dropped; 4 and Ks are
                // separate values.
                Assert.Equal("SplitSize", ReadSupport.field);
                Assert.Equal(new[] { "4", "Ks" }, ReadSupport.values.Select(v => v.Data).ToArray());

                // RdPrjFileVer: integer part and fraction digits as integers.
                ReadSupport.ReadLine(file, true);
                // 1.25 splits into 1 and 25.
                Assert.Equal(1u, ReadSupport.GetIntPartFromFloat(ReadSupport.values[0].Data));
                Assert.Equal(25u, ReadSupport.GetDecPartFromFloat(ReadSupport.values[0].Data));

                // An empty quoted value does not empty the values after it.
                ReadSupport.ReadLine(file, true);
                Assert.Equal(new[] { "", "3-0", "Bin" }, ReadSupport.values.Select(v => v.Data).ToArray());
            }
        }

        [Fact]
        public void GroupStr_ProbeTexts_ParseAndMakeBack()
        {
            // Make returns one flag per probe number: 19-16 sets 16 to 19, then 3 and 0 are set.
            bool[] probes = new ParseGroupStr().Make("19-16, 3, 0");

            Assert.Equal(new[] { 0, 3, 16, 17, 18, 19 }, Enumerable.Range(0, 20).Where(i => probes[i]).ToArray());
            // Written back with the highest probes first, a run of consecutive probes as high-low.
            Assert.Equal("19-16, 3, 0", new MakeGroupStr().Make(probes));

            // A range given low first is swapped; out-of-range and non-numeric items are skipped.
            probes = new ParseGroupStr().Make("0-2,25,x,7-20,5");
            // Trace: 0-2 gives 0, 1 and 2; 25, x and 7-20 add nothing; 5 adds probe 5; written
            // back highest first, this is 5, 2-0.
            Assert.Equal("5, 2-0", new MakeGroupStr().Make(probes));
            // No text gives no probes, and no probes give empty text.
            Assert.Equal("", new MakeGroupStr().Make(new ParseGroupStr().Make("")));
        }

        [Fact]
        public void LogCfg_WrittenWords_AreTheWordsReadLoggingParses()
        {
            ConfigStore store = Store();
            // The setters mark the project modified through WPF: set the fields they store.
            foreach ((string name, uint value) f in new[] { ("loggingType", Logging.LOG_TYPE_FIXED_DURATION), ("nrOfTriggers", 12u),
                ("triggersUnit", Logging.TRIGGERS_UNIT_KSAMPLES), ("duration", 3u), ("durationUnit", Logging.DURATION_UNIT_HOURS),
                ("clockSource", Logging.CLOCK_SOURCE_EXTERNAL), ("clockDivision", 7u), ("splitSize", 5u), ("splitSizeUnit", Logging.SPLIT_SIZE_UNIT_GSAMPLES) })
            {
                // The fields are found by name with reflection, so renaming one makes GetField
                // return null and this line throw.
                typeof(Logging).GetField(f.name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(store.logging, f.value);
            }

            // Fields extracts only LogCfg from the file WriteSections produces.
            Dictionary<string, string[]> fields = Fields(Write(store, new WriteSections()), "LogCfg");

            // Each word below is the case label of ReadLogging that maps back to the value set.
            Assert.Equal(new[] { "1.0" }, fields["PrjFileVer"]);
            Assert.Equal(new[] { "Duration" }, fields["LoggingType"]);
            Assert.Equal(new[] { "12", "Kt" }, fields["NrOfTriggers"]);
            Assert.Equal(new[] { "3", "h" }, fields["Duration"]);
            Assert.Equal(new[] { "External" }, fields["ClockSource"]);
            Assert.Equal(new[] { "7" }, fields["ClockDivision"]);
            Assert.Equal(new[] { "5", "Gs" }, fields["SplitSize"]);
        }

        [Fact]
        public void DecodersAndDebugModes_WrittenSections_ReadBackAsWritten()
        {
            ConfigStore store = Store();
            DefinedDecoderI2C i2c1 = new DefinedDecoderI2C { Name = "Bus A", ProbeNrSCL = 4, ProbeNrSDA = 5 };
            DefinedDecoderI2C i2c2 = new DefinedDecoderI2C { Name = "Bus B", ProbeNrSCL = 17, ProbeNrSDA = 18 };
            DefinedDecoderSPI spi = new DefinedDecoderSPI
            {
                Name = "Flash", ProbeNrClock = 2, ClockSamplingEdge = DefinedDecoderSPI.ClockEdges.Falling,
                SerialLines = new List<uint> { 3, 5 }, DecodingOrder = DefinedDecoderSPI.DecodingOrders.LSBitFirst,
                SlaveSelectEnable = true, SlaveSelectLines = new List<uint> { 9 }, SlaveSelectPolarity = DefinedDecoderSPI.Polarity.ActiveLow,
                IdleTimeEnable = true, IdleTimeValue = 250, IdleTimeType = DefinedDecoderSPI.IdleTimeTypes.TimeInNs,
                FrameSizeEnable = false, FrameSizeValue = 8
            };
            // Inserted I2C, SPI, I2C, so the read-back order shows the writers' grouping rather
            // than the insertion order.
            store.definedDecodersList.Add(i2c1);
            store.definedDecodersList.Add(spi);
            store.definedDecodersList.Add(i2c2);
            store.debugModes.DisbaleLoadFirmware = true;

            string path = Write(store, new WriteDecoderI2C(), new WriteDecoderSpi(), new WriteDebugModes());

            ConfigStore loaded = Store();
            // Preset true here; the assertion below expects false after reading, so the DebugModes
            // section sets this flag from the file instead of leaving it as it was.
            loaded.debugModes.UseDebugCounter = true;
            // Keys are the section names without brackets, as Read trims them.
            Read(path, loaded, new Dictionary<string, ReadSection> {
                { "DecoderI2C", new ReadDecoderI2C() }, { "DecoderSPI", new ReadDecoderSpi() }, { "DebugModes", new ReadDebugModes() } });

            // The writers put the I2C blocks first, so the list order is I2C, I2C, SPI.
            Assert.Equal(3, loaded.definedDecodersList.Count);
            Assert.True(i2c1.IsSame((DefinedDecoderI2C)loaded.definedDecodersList[0]));
            Assert.True(i2c2.IsSame((DefinedDecoderI2C)loaded.definedDecodersList[1]));
            Assert.True(spi.IsSame((DefinedDecoderSPI)loaded.definedDecodersList[2]));
            Assert.True(loaded.debugModes.DisbaleLoadFirmware);
            Assert.False(loaded.debugModes.UseDebugCounter);
        }
    }
}
