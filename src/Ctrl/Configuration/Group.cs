/*
 * Models named probe groups and their display format. Group holds a name, the probe selection both
 * as text and as a bool array, and a format code; GroupList is the observable collection of
 * groups. Setting Name, ProbesStr or Probes tells the main window that the project changed.
 * PropertyChanged is raised only when Update is called, so code that edits a group calls Update to
 * refresh its bindings. ConvParam packs the current format and probe array into a ConvParamVal.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;

namespace LogStormStudio.Ctrl.Configuration
{      
    /// <summary>
    /// Pairs a format code with a probe array; the constructor stores the array reference as given,
    /// so it stays shared with its source.
    /// </summary>
    public class ConvParamVal
    {
        public uint format;
        public bool[] probes;

        public ConvParamVal(uint format, bool[] probes)
        {
            this.format = format;
            this.probes = probes;
        }
    }

   public class Group : INotifyPropertyChanged
    {
        /// <summary>
        /// Length of the default probe array; an array passed to the constructor or to Probes is
        /// taken as it is, whatever its length.
        /// </summary>
        public const uint NR_OF_TRIGGERS = 20;

        /// <summary>
        /// Codes held in Format; ReadProbeGroups maps "Bin" and "Int" onto these and any other text
        /// onto hexadecimal.
        /// </summary>
        public const uint FORMAT_BINARY = 0;
        public const uint FORMAT_HEXADECIMAL = 1;
        public const uint FORMAT_INTEGER = 2;
        private uint fieldWidth;

        string name = "";
        string probesStr = "";
        bool[] probes = new bool[NR_OF_TRIGGERS];
        uint format = FORMAT_HEXADECIMAL;

        public Group()
        {
            this.Name = "";
            this.ProbesStr = "";
            // The default constructor keeps the 20 cleared probes of the field initializer and
            // sets binary format, not the hexadecimal field default.
            this.Format = Group.FORMAT_BINARY;
        }

        /// <summary>
        /// A null probes argument keeps the 20 cleared entries from the field initializer instead
        /// of replacing them.
        /// </summary>
        public Group(string name, string probesStr, bool[] probes, uint format)
        {
            this.Name = name;
            this.ProbesStr = probesStr;
            if (probes != null)
            {
                this.Probes = probes;
            }
            this.Format = format;
        }

        public string Name       
        {
            get { return name; }
            set
            {
                name = value;
                ProjectModified();
            }
        }
       
        public string ProbesStr
        {
            get { return probesStr; }
            set
            {
                probesStr = value;
                ProjectModified();
            }
        }
        
        public bool[] Probes
        {
            get { return probes; }
            set 
            { 
                probes = value;
                ProjectModified();
            }
        }
     
        /// <summary>
        /// Unlike Name, ProbesStr and Probes, setting Format or FieldWidth does not mark the
        /// project modified.
        /// </summary>
        public uint Format
        {
            get { return format; }
            set { format = value; }
        }

        public uint FieldWidth
        {
            get { return fieldWidth; }
            set { fieldWidth = value; }            
        }

        /// <summary>
        /// Built fresh on each read; it holds the same probe array as this group, so a change made
        /// through either one is seen by both.
        /// </summary>
        public ConvParamVal ConvParam
        {
            get { return new ConvParamVal(this.Format, this.Probes); }          
        }

        /// <summary>
        /// Announces Probes, ProbesStr and Format only; Name and FieldWidth changes are not
        /// announced here.
        /// </summary>
        public void Update()
        {
            NotifyPropertyChanged("Probes");
            NotifyPropertyChanged("ProbesStr");
            NotifyPropertyChanged("Format");
        }

        /// <summary>
        /// Casts the application's main window to MainWnd and flags the project as modified; with
        /// no main window it returns without doing anything.
        /// </summary>
        private void ProjectModified()
        {
            MainWnd form = (MainWnd)Application.Current.MainWindow;
            if (form == null)
                return;

            form.ProjectModified(true);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion
    }

    /// <summary>
    /// Reset empties the list through Clear, which raises a collection Reset notification to bound
    /// views.
    /// </summary>
    public class GroupList: ObservableCollection<Group>
    {
        public GroupList()
             
        {
        }

        public void Reset()
        {
            this.Clear();
        }
    }
}
