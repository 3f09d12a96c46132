/*
 * Holds one trigger pattern: an enable flag, a mask value, and an array of NR_OF_TRIGGERS
 * sensitivity codes. Each setter stores the value, raises PropertyChanged for bound controls, and
 * flags the project as modified through the main window. Reset restores these through the same
 * setters.
 */
using System.ComponentModel;

namespace LogStormStudio.Ctrl.Configuration
{
    public class TriggerPattern : INotifyPropertyChanged
    {
        /// <summary>
        /// Length of the sensitivity array that Reset creates; each element holds one of the
        /// SENSITIVITY_ codes.
        /// </summary>
        public const uint NR_OF_TRIGGERS = 20;

        // Mask
        public const uint MASK_AND = 0;
        /// <summary>
        /// Values for Mask.
        /// </summary>
        public const uint MASK_OR = 1;

        // Sensitivity
        public const uint SENSITIVITY_DONT_CARE = 0;
        public const uint SENSITIVITY_RISING = 1;
        public const uint SENSITIVITY_FALLING = 2;
        public const uint SENSITIVITY_TOGGLE = 3;
        public const uint SENSITIVITY_HIGH = 4;
        public const uint SENSITIVITY_LOW = 5;

        private bool enable;
        private uint mask;
        /// <summary>
        /// Changing elements of this array in place raises no notification and does not mark the
        /// project as modified; only replacing the whole array does.
        /// </summary>
        private uint[] sensitivity = new uint[NR_OF_TRIGGERS];

        public bool Enable
        {
            set
            {
                this.enable = value;
                NotifyPropertyChanged("Enable");
                ProjectModified();
            }
            get { return enable; }
        }

        public uint Mask
        {
            set
            {
                this.mask = value;
                NotifyPropertyChanged("Mask");
                ProjectModified();
            }
            get { return mask; }
        }

        /// <summary>
        /// The getter returns the stored array itself, not a copy.
        /// </summary>
        public uint[] Sensitivity
        {
            set
            {
                // The array is stored as given; Reset replaces it with a new NR_OF_TRIGGERS one.
                this.sensitivity = value;
                NotifyPropertyChanged("Sensitivity");
                ProjectModified();
            }
            get { return sensitivity; }
        }

        public void Reset()
        {
            // Each assignment goes through its setter, so resetting also marks the project as
            // modified.
            Enable = false;
            Mask = MASK_AND;
            // A new array through the setter notifies the bound combos; its elements are 0,
            // SENSITIVITY_DONT_CARE.
            Sensitivity = new uint[NR_OF_TRIGGERS];
        }

        /// <summary>
        /// Returns without doing anything when no main window exists yet; otherwise calls
        /// ProjectModified(true) on it.
        /// </summary>
        private void ProjectModified()
        {
            MainWnd mw = (MainWnd)System.Windows.Application.Current.MainWindow;
            if (mw == null)
                return;

            mw.ProjectModified(true);
        }

        // Make it observable on the GUI
        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        private void NotifyPropertyChanged(string info)
        {
            // Null when no control is bound, in which case nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
