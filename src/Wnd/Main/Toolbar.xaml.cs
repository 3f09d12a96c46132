using System.Windows;
using System.Windows.Controls;

using LogStormStudio.Wnd.Main;

namespace LogStormStudio.Wnd.Main
{
    /// <summary>
    /// Top tool bar
    /// </summary>
    public partial class Toolbar : UserControl
    {
        /// <summary>
        /// main window pointer
        /// </summary>
        MainWnd mw;

        /// <summary>
        /// constructor - called only once in the main window constructor
        /// </summary>
        public Toolbar()
        {
            InitializeComponent();
            // The cast relies on the main window already being the MainWnd instance when this
            // control is built; hosting the toolbar under any other main window throws
            // InvalidCastException.
            mw = (MainWnd)Application.Current.MainWindow;
        }

        //-----------------------------------------------------------------------------
        /// <summary>
        /// create a new empty project
        /// </summary>
        private void NewEmptyProject_Click(object sender, RoutedEventArgs e)
        {
            // Every project, device and acquisition button only forwards to mw.commands, so what
            // each button does lives in those commands.
            mw.commands.New();
        }

        /// <summary>
        /// load a project
        /// </summary>
        private void LoadProject_Click(object sender, RoutedEventArgs e)
        {
            mw.commands.Load();
        }

        /// <summary>
        /// save a project with the same name
        /// </summary>
        private void SaveProject_Click(object sender, RoutedEventArgs e)
        {
            mw.commands.SaveProject();
        }

        /// <summary>
        /// save the project with a different name
        /// </summary>
        private void SaveProjectAs_Click(object sender, RoutedEventArgs e)
        {
            mw.commands.SaveProjectAs();
        }

        /// <summary>
        /// select  the LogStorm instance
        /// </summary>
        private void SelectDevice_Click(object sender, RoutedEventArgs e)
        {
            mw.commands.SelDev();
        }

        /// <summary>
        /// run an acquisition
        /// </summary>
        public void Run_Click(object sender, RoutedEventArgs e)
        {
            mw.commands.Run();            
        }

        /// <summary>
        /// stop an acquisition
        /// </summary>
        public void Stop_Click(object sender, RoutedEventArgs e)
        {
            mw.commands.Stop();
        }

        /// <summary>
        /// run gtkwave
        /// </summary>
        public void GTKWave_Click(object sender, RoutedEventArgs e)
        {
            // CfgGtkWave is always called first, on every click, before the command that runs
            // GTKWave.
            mw.CfgGtkWave();
            mw.commands.GTKWave();
        }

        /// <summary>
        /// run a decoder
        /// </summary>
        public void Decoders_Click(object sender, RoutedEventArgs e)
        {
            mw.commands.Decoders();
        }

        /// <summary>
        /// install a license
        /// </summary>
        private void InstallLicense_Click(object sender, RoutedEventArgs e)
        {
            // License, help and about reuse the main menu handlers, so toolbar and menu act the
            // same; those handlers receive the toolbar button as sender, not a menu item.
            mw.MainMenu.InstallLicense_Click(sender, e);
        }

        /// <summary>
        /// open a web browser with online help
        /// </summary>
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            mw.MainMenu.OnlineHelp_Click(sender, e);
        }

        /// <summary>
        /// click on help about menu
        /// </summary>
        private void About_Click(object sender, RoutedEventArgs e)
        {
            mw.MainMenu.About_Click(sender, e);
        }
    }
}
