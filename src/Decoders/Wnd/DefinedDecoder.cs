using System;
using System.ComponentModel;

namespace LogStormStudio.Decoders.Wnd
{
    /// <summary>
    /// Decoder types; the values are the index of the type combo box in NewDecoderWnd and the
    /// Type stored in DefinedDecoder.
    /// </summary>
    public enum DefinedDecoderTypes
    {
        I2C = 0,
        SPI = 1
    }

    /// <summary>
    /// Settings shared by every decoder: its name and type. Name changes are notified, so lists
    /// that show the name follow a rename.
    /// </summary>
    public class DefinedDecoder : INotifyPropertyChanged
    {
        private string name = "";
        private uint type;
        private bool modified = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return name; }
            set { name = value; NotifyPropertyChanged("Name"); }
        }

        public uint Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Set by SetModified; nothing clears it.
        /// </summary>
        public bool Modified
        {
            get { return modified; }
        }

        public void SetModified()
        {
            modified = true;
        }

        public bool IsSame(DefinedDecoder decoder)
        {
            if (Name != decoder.Name)
                return false;

            if (Type != decoder.Type)
                return false;

            return true;
        }

        public void Copy(DefinedDecoder decoder)
        {
            Name = decoder.Name;
            Type = decoder.Type;
        }

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
