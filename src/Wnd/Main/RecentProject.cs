/*
 * Keeps a most-recently-used list of project file paths, newest first, backed by a text file with
 * one path per line in the user's application data folder. Push moves or adds a path to the front,
 * trims the list to eight entries and rewrites the file. The constructor reloads the file,
 * dropping paths whose files no longer exist. Being an ObservableCollection, the list raises
 * change notifications for bound views.
 */
using System.IO;               // File, StreamReader, StreamWriter, ...
using System.Diagnostics;      // Process
using System;                  // System, Exception, GC, ...
using System.Text;             // StringBuilder
using System.Collections.ObjectModel;

using LogStormStudio.Wnd.Main;

namespace LogStormStudio.Wnd.Main
{
    public class RecentProject
    {
        private string fileName = "";
        public RecentProject(string fileName) 
        { 
            this.fileName = fileName;
        }

        public string FileName
        {
            get { return this.fileName; }
            set { this.fileName = value; }
        }

    }

    public class RecentProjectsList : ObservableCollection<RecentProject>
    {
        /// <summary>
        /// The cap is applied in Push: pushing a ninth new path removes the last, oldest entry.
        /// </summary>
        const int MAX_LENGTH = 8;
        string PrgExecPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        string RecentPath  = "";
        private MainWnd mw = (MainWnd)System.Windows.Application.Current.MainWindow;

        public RecentProjectsList()
        {
            RecentPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\LanroTec\\LogStormStudio\\Recent.ini";
            Load();
        }

        public void Push(string fileName)
        {
            int i = 0;

            // An existing entry is removed first, so the path appears only once, at the front.
            if ((i = Found(fileName)) >= 0)
            {
                RemoveAt(i);
            }

            Insert(0, new RecentProject(fileName));
            if (Count > MAX_LENGTH)
            {
                RemoveItem(Count - 1);
            }
            Save();
        }

        /// <summary>
        /// Paths are compared as exact, case-sensitive strings, so the same file written with
        /// different letter case gets a second entry.
        /// </summary>
        private int Found(string fileName)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].FileName == fileName)
                {
                    return i;
                }

            }
            return -1;
        }

        /// <summary>
        /// Empties the list, then adds each line that names an existing file, in file order.
        /// Returns 0 on success, -1 when the file doesn't exist yet and -2 on any other read error,
        /// keeping whatever entries were added before the failure.
        /// </summary>
        private int Load()
        {
            int retValue = 0;

            this.Clear();

            try
            {
                string buf;
                using (StreamReader file = new StreamReader(RecentPath))
                {
                    while((buf = file.ReadLine()) != null)
                    {
                        if (File.Exists(buf))
                        {
                            Add(new RecentProject(buf));
                        }
                    }
                    file.Close();
                }

            }
            catch (FileNotFoundException)
            {
                retValue = -1;
            }
            catch (Exception)
            {
                retValue = -2;
            }

            return retValue;
        }

        /// <summary>
        /// Rewrites the whole file, creating its folder first. Any failure returns -1 and leaves
        /// the list in memory unchanged.
        /// </summary>
        private int Save()
        {
            int retValue = 0;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(RecentPath));
                using (StreamWriter file = new StreamWriter(RecentPath))
                {
                    for (int i = 0; i < Count; i++)
                    {
                        file.WriteLine(this[i].FileName);
                    }
                    file.Close();
                }
            }
            catch (Exception)
            {
                retValue = -1;
            }

            return retValue;
        }
    }
}
