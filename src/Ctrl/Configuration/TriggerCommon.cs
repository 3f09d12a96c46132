/*
 * Holds a project's trigger settings: the trigger mode and three sample counts (number of samples,
 * pre-fetch and post-fetch), with their limits declared as MIN/MAX constants. Every setter follows
 * the same order. It stores the value, raises PropertyChanged for data binding, and then tells the
 * main window that the project was modified. Reset sets the mode to the sample-count type and sets
 * each count to its minimum.
 */
using System;
using System.Windows;
using System.ComponentModel;


namespace LogStormStudio.Ctrl.Configuration
{
    public class TriggerCommon : INotifyPropertyChanged
    {
        public const uint TRIGGER_TYPE_WHILE_VALID = 0;
        public const uint TRIGGER_TYPE_NR_OF_SAMPLES = 1;

        public const ulong MIN_NR_OF_SAMPLES = 8;
        public const ulong MAX_NR_OF_SAMPLES = 1099511627776;

        public const ulong MIN_PRE_FETCH = 8;
        public const ulong MAX_PRE_FETCH = 8388608;
        public const ulong MIN_POST_FETCH = 8;
        public const ulong MAX_POST_FETCH = 1099511627776;


        /// <summary>
        /// Starts in the sample-count mode, which is the same mode Reset restores. The three counts
        /// start at 0 until Reset runs.
        /// </summary>
        private uint triggerType = TRIGGER_TYPE_NR_OF_SAMPLES;
        private ulong numberOfSamples;
        private ulong preFetch;
        private ulong postFetch;

        public uint TriggerType
        {
            get { return this.triggerType; }
            set 
            { 
                this.triggerType = value; 
                NotifyPropertyChanged("TriggerType"); 
                this.ProjectModified(); 
            }
        }

        
        public ulong NumberOfSamples
        {
            get { return this.numberOfSamples; }
            set 
            { 
                this.numberOfSamples = value; 
                NotifyPropertyChanged("NumberOfSamples"); 
                this.ProjectModified(); 
            }
        }


        public ulong PreFetch
        {
            get { return this.preFetch; }
            set 
            { 
                this.preFetch = value; 
                NotifyPropertyChanged("PreFetch"); 
                this.ProjectModified(); 
            }
        }


        public ulong PostFetch
        {
            get { return this.postFetch; }
            set 
            { 
                this.postFetch = value; 
                NotifyPropertyChanged("PostFetch"); 
                this.ProjectModified(); 
            }
        }


        
        /// <summary>
        /// Reset goes through the setters, so one call raises four PropertyChanged events and marks
        /// the project as modified four times.
        /// </summary>
        public void Reset()
        {
            this.TriggerType = TRIGGER_TYPE_NR_OF_SAMPLES;
            this.NumberOfSamples = MIN_NR_OF_SAMPLES;
            this.PreFetch = MIN_PRE_FETCH;
            this.PostFetch = MIN_POST_FETCH;
        }


        // Informs the main window that the project was modified
        //
        private void ProjectModified()
        {
            // The explicit cast throws if the main window is some other Window type. The null
            // check covers the case where no main window exists yet.
            MainWnd mw = (MainWnd)Application.Current.MainWindow;
            if (mw == null) return;
            mw.ProjectModified(true);
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            // The event is null while nobody is subscribed, so raising it without this check would
            // throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
