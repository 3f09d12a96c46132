/*
 * Holds the logging settings of a project as properties a WPF view can bind to. Most setters store
 * the value, raise PropertyChanged with the property's name, and then flag the project as modified
 * through the main window. The exceptions are PrjFileVersion and the three directory properties,
 * which only store the value. Setting ClockDivision also recomputes the read-only ClockFrequency
 * text and raises its change. Reset restores the defaults through these setters, so it fires the
 * same notifications and modified flag as user edits do.
 */
using System;
using System.ComponentModel;
using System.Windows;       // For Application

namespace LogStormStudio.Ctrl.Configuration
{
    public class Logging : INotifyPropertyChanged
    {
        // Logging type
        public const uint LOG_TYPE_NR_OF_TRIGGERS = 0;
        /// <summary>
        /// Values for LoggingType.
        /// </summary>
        public const uint LOG_TYPE_FIXED_DURATION = 1;
        public const uint LOG_TYPE_TILL_STOPPED   = 2;

        // Ref. Configuration.ent
        // TOOL_GUI_SIZE_GIGASAMPLES   = 0;
        // TOOL_GUI_SIZE_MEGASAMPLES   = 1;
        // TOOL_GUI_SIZE_KILOSAMPLES   = 2;
        // TOOL_GUI_SIZE_SAMPLES       = 3;
        public const uint TRIGGERS_UNIT_GSAMPLES = 0;
        public const uint TRIGGERS_UNIT_MSAMPLES = 1;
        public const uint TRIGGERS_UNIT_KSAMPLES = 2;
        public const uint TRIGGERS_UNIT_SAMPLES = 3;

        public const uint DURATION_UNIT_DAYS = 0;
        public const uint DURATION_UNIT_HOURS = 1;
        public const uint DURATION_UNIT_MINUTES = 2;
        public const uint DURATION_UNIT_SECONDS = 3;
 
        public const uint CLOCK_SOURCE_INTERNAL = 0;
        public const uint CLOCK_SOURCE_EXTERNAL = 1;

        // As configured by LOG engine
        public const uint SPLIT_SIZE_UNIT_GSAMPLES = 0;
        public const uint SPLIT_SIZE_UNIT_MSAMPLES = 1;
        public const uint SPLIT_SIZE_UNIT_KSAMPLES = 2;

        public const uint MIN_NR_OF_TRIGGERS = 1;
        /// <summary>
        /// Bounds offered for NrOfTriggers; the NrOfTriggers setter stores whatever value it is
        /// given.
        /// </summary>
        public const uint MAX_NR_OF_TRIGGERS = 65536;

        public const uint MIN_CLOCK_DIVISION = 1;
        /// <summary>
        /// With MAX_CLOCK_FREQUENCY this range gives frequencies from 100 (division 1) down to
        /// 100/1024 (division 1024).
        /// </summary>
        public const uint MAX_CLOCK_DIVISION = 1024;

        // For GUI presentation
        public const uint MIN_SPLIT_SIZE = 1;
        /// <summary>
        /// 1024 * 1024 * 1024 = 1073741824, which still fits in a uint.
        /// </summary>
        public const uint MAX_SPLIT_SIZE = 1024 * 1024 * 1024;

        /// <summary>
        /// Numerator that MakeClockFrequency divides by clockDivision.
        /// </summary>
        public const uint MAX_CLOCK_FREQUENCY = 100;

        private uint prjFileVersion;
        private uint loggingType;
        private uint nrOfTriggers;
        /// <summary>
        /// These initializers cover only the state before Reset runs; nrOfTriggers and duration
        /// start at 0 here, while Reset sets them to 1.
        /// </summary>
        private uint triggersUnit = TRIGGERS_UNIT_SAMPLES;
        private uint duration;
        private uint durationUnit = DURATION_UNIT_SECONDS;
        private uint clockSource;
        private uint clockDivision = MIN_CLOCK_DIVISION;
        /// <summary>
        /// Stays empty until ClockDivision is set or Reset runs, because only MakeClockFrequency
        /// fills it.
        /// </summary>
        private string clockFrequency = "";
        /// <summary>
        /// Empty until Reset, which sets "-" in all three directory fields.
        /// </summary>
        private string projectDir = "";
        private string outputDir = "";
        private string resultDir = "";

        private uint splitSize = MIN_SPLIT_SIZE;
        private uint splitSizeUnit = SPLIT_SIZE_UNIT_MSAMPLES;

        /// <summary>
        /// Has no notification or modified flag, so setting the file version does not mark the
        /// project as changed.
        /// </summary>
        public uint PrjFileVersion
        {
            set { this.prjFileVersion = value; }
            get { return prjFileVersion; }
        }

        public uint LoggingType
        {
            set
            {
                this.loggingType = value;
                NotifyPropertyChanged("LoggingType");
                ProjectModified();
            }
            get { return loggingType; }
        }

        public uint NrOfTriggers
        {
            set
            {
                this.nrOfTriggers = value;
                NotifyPropertyChanged("NrOfTriggers");
                ProjectModified();
            }
            get { return nrOfTriggers; }
        }

        public uint TriggersUnit
        {
            set
            {
                this.triggersUnit = value;
                NotifyPropertyChanged("TriggersUnit");
                ProjectModified();
            }
            get { return triggersUnit; }
        }

        public uint Duration
        {
            set
            {
                this.duration = value;
                NotifyPropertyChanged("Duration");
                ProjectModified();
            }
            get { return duration; }
        }

        public uint DurationUnit
        {
            set
            {
                this.durationUnit = value;
                NotifyPropertyChanged("DurationUnit");
                ProjectModified();
            }
            get { return durationUnit; }
        }

        public uint ClockSource
        {
            set
            {
                this.clockSource = value;
                NotifyPropertyChanged("ClockSource");
                ProjectModified();
            }
            get { return clockSource; }
        }

        /// <summary>
        /// Order of steps: ClockDivision is notified first, then MakeClockFrequency raises
        /// ClockFrequency, then the project is flagged as modified.
        /// </summary>
        public uint ClockDivision
        {
            set
            {
                this.clockDivision = value;
                NotifyPropertyChanged("ClockDivision");
                MakeClockFrequency();
                ProjectModified();
            }
            get { return clockDivision; }
        }

        private void MakeClockFrequency()
        {
            // Float division, so a division of 4 gives "25", and 0 gives infinity instead of
            // throwing; the text follows the current culture's number format.
            clockFrequency = (Convert.ToString((float)MAX_CLOCK_FREQUENCY / (float)clockDivision));
            NotifyPropertyChanged("ClockFrequency");
        }

        /// <summary>
        /// Read-only; its value changes only through MakeClockFrequency.
        /// </summary>
        public string ClockFrequency
        {
            get { return clockFrequency; }
        }

        public string ProjectDir
        {
            set { this.projectDir = value; }
            get { return projectDir; }
        }

        public string OutputDir
        {
            set { this.outputDir = value; }
            get { return outputDir; }
        }

        public string ResultDir
        {
            set { this.resultDir = value; }
            get { return resultDir; }
        }

        public uint SplitSize
        {
            set
            {
                this.splitSize = value;
                NotifyPropertyChanged("SplitSize");
                ProjectModified();
            }
            get { return splitSize; }
        }

        public uint SplitSizeUnit
        {
            set
            {
                this.splitSizeUnit = value;
                NotifyPropertyChanged("SplitSizeUnit");
                ProjectModified();
            }
            get { return splitSizeUnit; }
        }

        /// <summary>
        /// Every setter call here raises its own PropertyChanged and, except for the version and
        /// directories, marks the project as modified.
        /// </summary>
        public void Reset()
        {
            PrjFileVersion = 0;
            LoggingType = Logging.LOG_TYPE_NR_OF_TRIGGERS;
            NrOfTriggers = 1;
            TriggersUnit = TRIGGERS_UNIT_SAMPLES;
            Duration = 1;
            DurationUnit = DURATION_UNIT_SECONDS;
            ClockSource = CLOCK_SOURCE_INTERNAL;
            ClockDivision = MIN_CLOCK_DIVISION;
            MakeClockFrequency();
            // "-" is stored as the displayed placeholder for the directories.
            ProjectDir = "-";
            OutputDir = "-";
            ResultDir = "-";
            SplitSize = MIN_SPLIT_SIZE;
            SplitSizeUnit = SPLIT_SIZE_UNIT_MSAMPLES;
        }

        /// <summary>
        /// Returns without doing anything while the application has no main window; otherwise tells
        /// the main window that the project changed.
        /// </summary>
        private void ProjectModified()
        {
            MainWnd mw = (MainWnd)System.Windows.Application.Current.MainWindow;
            if ( mw == null)
                return;

            mw.ProjectModified(true);
        }

        // Make it observable on the GUI
        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        private void NotifyPropertyChanged(string info)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

    }
}
