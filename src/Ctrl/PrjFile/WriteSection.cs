/*
 * Base class for writing one project-file section. Write picks up the main window's config store
 * and the given writer, then calls WriteHeader and WriteData, which are empty virtual hooks for
 * derived classes to fill in.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using LogStormStudio.Ctrl.Configuration;
using LogStormStudio.Ctrl.OutputFiles;

namespace LogStormStudio.Ctrl.PrjFile
{
    public class WriteSection
    {
        // Debug Message
        public String msg = "";
        private MainWnd mainWnd;
        public ConfigStore configStore;
        public StreamWriter file;

        // Constructor
        public WriteSection()
        {
            
        }

        public void Write(StreamWriter file)
        {
            // The fields are set on each Write call rather than in the constructor, so the hooks
            // can rely on them only while Write runs.
            this.mainWnd = (MainWnd)Application.Current.MainWindow;
            this.configStore = this.mainWnd.configStore;
            this.file = file;

            // Write Section
            this.WriteHeader();
            this.WriteData();
        }

        public virtual void WriteHeader() {}
        public virtual void WriteData()   {}
    }

}
