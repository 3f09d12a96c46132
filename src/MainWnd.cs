/*
 * Main window of a WPF application. It connects the designer-built panes to a MainCtrl controller,
 * a decoder window manager, a shared ConfigStore and a Registry, and forwards menu and toolbar
 * commands to a Commands object. The constructor sets up the config store, the recent-projects
 * list and the title. The Loaded handler creates the controller and the decoder manager, so
 * members that use them expect Loaded to have run first. Other code updates the status icons, the
 * title and the enabled state of the run-related controls through small public methods. A static
 * output-pane reference lets code without a window instance write to the log.
 */
namespace LogStormStudio
{
    using LogStormStudio.Ctrl;
    using LogStormStudio.Ctrl.Configuration;
    using LogStormStudio.Uc.ConfigLogging;
    using LogStormStudio.Uc.ConfigTrigger;
    using LogStormStudio.Uc.Output;
    using LogStormStudio.Uc.Result;
    using LogStormStudio.Uc.Runs;
    using LogStormStudio.Uc.Status;
    using LogStormStudio.Wnd.Main;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using System.Xml.Serialization;

    public partial class MainWnd : Window
    {
        /// <summary>
        /// Static copy of the output pane, set in Window_Loaded. It is null until then, so Output
        /// and MsgErr have nothing to write to before the window has loaded.
        /// </summary>
        public static OutputUC outputUC;

        public MainCtrl mainCtrl;

        public DecoderWndMgmt decoderWndMgmt;

        public RecentProjectsList RecentFilesList;

        public Commands commands;

        /// <summary>
        /// Created as a field initializer so the constructor can bind to its logging section and
        /// reset it. The same instance is passed by ref to the trigger pane in Window_Loaded and
        /// filled by CfgGtkWave.
        /// </summary>
        public ConfigStore configStore = new ConfigStore();

        /// <summary>
        /// Holds the project file name and modified flag that ProjectModified reads and writes.
        /// </summary>
        public Registry registry;

        public MainWnd()
        {
            this.InitializeComponent();
            this.registry = new Registry();
            // Each docking pane starts on its first tab, so the window opens in a fixed layout.
            this.cfgPane.SelectedContentIndex = 0;
            this.outputPane1.SelectedContentIndex = 0;
            this.outputPane2.SelectedContentIndex = 0;
            this.ConfigLogging.DataContext = this.configStore.logging;
            this.configStore.Reset();
            // The window and the menu's recent-projects submenu share one list object, taken from
            // the submenu's ItemsSource. The cast throws if that source is some other non-null
            // type.
            this.RecentFilesList = (RecentProjectsList)this.MainMenu.recentProjectsSubMenu.ItemsSource;
            this.commands = new Commands();
            new LogStormStudio.Wnd.About.CheckForUpdatesWnd(false);
            this.MakeTitle();
        }
 
        /// <summary>
        /// CLR wrapper over the routed event, so handlers can be attached with += or in XAML.
        /// Adding and removing go through AddHandler and RemoveHandler on this window.
        /// </summary>
        public event RoutedEventHandler DeviceIdle
        {
            add { AddHandler(DeviceIdleEvent, value); }
            remove { RemoveHandler(DeviceIdleEvent, value); }
        }

        public event RoutedEventHandler NewProject
        {
            add { AddHandler(NewProjectEvent, value); }
            remove { RemoveHandler(NewProjectEvent, value); }
        }
 
        /// <summary>
        /// Called by UpdateDecoders. The event starts at this window and uses the bubble strategy,
        /// so it travels only upward from the window; child elements never receive it.
        /// </summary>
        private void RaiseDeviceIdleEvent()
        {
            RoutedEventArgs e = new RoutedEventArgs(DeviceIdleEvent);
            RaiseEvent(e);
        }

        public static readonly RoutedEvent DeviceIdleEvent = EventManager.RegisterRoutedEvent("DeviceIdle",
            RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (MainWnd));


        public void RaiseNewProjectEvent()
        {
            RoutedEventArgs e = new RoutedEventArgs(NewProjectEvent);
            RaiseEvent(e);
        }

        public static readonly RoutedEvent NewProjectEvent = EventManager.RegisterRoutedEvent("NewProject",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MainWnd));

        /// <summary>
        /// For each command, the first argument is the display text shown by bound menu items and
        /// the second is the command's name.
        /// </summary>
        public static readonly RoutedUICommand Load = new RoutedUICommand("Load Project", "Load", typeof(MainWnd));
        public static readonly RoutedUICommand FindNext = new RoutedUICommand("Find Next", "FindNext", typeof(MainWnd));
        public static readonly RoutedUICommand FindPrevious = new RoutedUICommand("Find Previous", "FindPrevious", typeof(MainWnd));
        public static readonly RoutedUICommand GoTo = new RoutedUICommand("Go to sample", "GoTo", typeof(MainWnd));
        public static readonly RoutedUICommand SelDev = new RoutedUICommand("Select Device", "SelDev", typeof(MainWnd));
        public static readonly RoutedUICommand Run = new RoutedUICommand("Run Job", "Run", typeof(MainWnd));
        public static readonly RoutedUICommand Stop = new RoutedUICommand("Stop Job", "Stop", typeof(MainWnd));
        public static readonly RoutedUICommand GTKWave = new RoutedUICommand("Start GTKWave", "GTKWave", typeof(MainWnd));
        public static readonly RoutedUICommand Decoders = new RoutedUICommand("Decoders Window", "Decoders", typeof(MainWnd));

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            outputUC = OutputUC;
            // mainCtrl and decoderWndMgmt are also assigned only here. ClearGui dereferences them,
            // so it expects Loaded to have run first; Window_Closing skips a null mainCtrl, as when
            // a failed start closes the window from the MainCtrl constructor. The six panes are
            // passed by ref as fields of this window.
            mainCtrl = new MainCtrl(ref SampleUC, ref RunUC, ref OverflowUC, ref GroupUC, ref SelectOutputFileUC, ref StatusUC);
            decoderWndMgmt = new DecoderWndMgmt();
            ConfigTrigger.SetConfigStore(ref this.configStore);

            // The status pane's dock height is set in code once the window has loaded, overriding
            // any height from markup.
            statusPane.DockHeight = new GridLength(120);
            statusBar.clockFreqTextBox.DataContext = this.configStore.logging;

            // Writes a version banner as the first log line, after outputUC has been assigned
            // above.
            outputUC.Write("LOG Storm Studio v" + new Version().Get() + "\n\n");
        }
        
        /// <summary>
        /// Lets the controller shut down while the window closes. The event is never cancelled, so
        /// the close always goes ahead.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (mainCtrl != null) mainCtrl.Exit();
        }
        public static OutputUC Output 
        {
            get 
            {
                return outputUC;
            }
        }

        /// <summary>
        /// Resets the GUI between projects: it clears the controller, the run history, the title
        /// suffix, every decoder and the log text. rWnd is the application's main window cast to
        /// MainWnd, and that cast throws if the main window is some other type.
        /// </summary>
        public void ClearGui() 
        {
            MainWnd rWnd = (MainWnd)Application.Current.MainWindow;

            this.mainCtrl.Clear();

            this.RunHistory.Clear();

            // An empty name makes SetProjectName leave only the base title.
            this.SetProjectName("");

            rWnd.decoderWndMgmt.DeleteAllDecoders();

            rWnd.OutputUC.logTextBox.Clear();
        }

     /// <summary>
     /// Builds an image from a relative URI that resolves against the application's own resources.
     /// BeginInit and EndInit bracket the property setting, so loading starts only after UriSource
     /// is set.
     /// </summary>
     private BitmapImage MakeBitmapImage( string ImageName )
     {
         BitmapImage rBitmapImage = new BitmapImage();
         rBitmapImage.BeginInit();
         rBitmapImage.UriSource = new Uri(ImageName , UriKind.Relative);
         rBitmapImage.EndInit();

         return rBitmapImage;
     }

     public void DeviceConnected(bool Connected)
     {
         string imageName = Connected ? "/Images/Checked.ico" : "/Images/Delete_2.ico";
         this.statusBar.deviceConnectedImage.Source = this.MakeBitmapImage(imageName);
     }

     public void ProjectLoaded(bool Loaded)
     {
         string imageName = Loaded ? "/Images/Checked.ico" : "/Images/Delete_2.ico";
         this.statusBar.projectDefinedImage.Source = this.MakeBitmapImage(imageName);
     }

     /// <summary>
     /// The saved icon shows as checked only when the project is unmodified and has a file name.
     /// For example, Modified=false with an empty ProjectFileName still shows the delete icon,
     /// because a project with no file name counts as unsaved.
     /// </summary>
     public void ProjectModified(bool Modified)
     {
         string imageName;
         if (!Modified && this.registry.ProjectFileName != string.Empty)
         {
             imageName = "/Images/Checked.ico";
         }
         else
         {
             imageName = "/Images/Delete_2.ico";
         }

         // Guards against the status bar image not being available yet, so the registry flag below
         // is still updated.
         if (this.statusBar.projectSavedImage != null)
         {
             this.statusBar.projectSavedImage.Source = this.MakeBitmapImage(imageName);
         }

         if (this.registry != null)
         {
             this.registry.ProjectModified = Modified;
         }
     }

     private void MakeTitle()
     {
         this.Title = "LOG Storm Studio";
     }

     /// <summary>
     /// Rebuilds the title from the base text on every call, so suffixes never pile up. For
     /// example, "Foo" gives "LOG Storm Studio - Foo", and a later "Bar" replaces it rather than
     /// adding to it.
     /// </summary>
     public void SetProjectName(string ProjectName)
     {
         this.MakeTitle();
         if (ProjectName != "")
         {
             this.Title += " - " + ProjectName;
         }
     }

     /// <summary>
     /// Moves the write onto the UI thread with Dispatcher.Invoke, which blocks the caller until it
     /// finishes. This lets the method be called from worker threads.
     /// </summary>
     public void MsgErr(uint Err)
     {
         this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
         {
             outputUC.Write("Error : received unknown or unexpected message!\n");
         }));
     }

     /// <summary>
     /// idle=true enables the project, device, run, GTKWave and decoder controls at full opacity
     /// and disables Stop; idle=false does the reverse. Disabled controls are dimmed to 0.25,
     /// except that menu Run and Stop dim only to 0.5. For example, with idle=false the toolbar Run
     /// is 0.25, the menu Run is 0.5, and Stop is 1.0 in both places.
     /// </summary>
     public void UpdateButton(bool idle)
     {
         double opacity = idle ? 1.0 : 0.25;
         double menuRunOpacity = idle ? 1.0 : 0.5;
         double stopOpacity = idle ? 0.25 : 1.0;
         double menuStopOpacity = idle ? 0.5 : 1.0;

         this.Toolbar.NewEmptyProject.IsEnabled = idle;
         this.Toolbar.NewEmptyProject.Opacity = opacity;
         this.MainMenu.NewEmptyProject.IsEnabled = idle;
         this.MainMenu.NewEmptyProject.Opacity = opacity;

         this.Toolbar.LoadProject.IsEnabled = idle;
         this.Toolbar.LoadProject.Opacity = opacity;
         this.MainMenu.LoadProject.IsEnabled = idle;
         this.MainMenu.LoadProject.Opacity = opacity;

         this.Toolbar.SaveProject.IsEnabled = idle;
         this.Toolbar.SaveProject.Opacity = opacity;
         this.MainMenu.SaveProject.IsEnabled = idle;
         this.MainMenu.SaveProject.Opacity = opacity;

         this.Toolbar.SaveProjectAs.IsEnabled = idle;
         this.Toolbar.SaveProjectAs.Opacity = opacity;
         this.MainMenu.SaveProjectAs.IsEnabled = idle;
         this.MainMenu.SaveProjectAs.Opacity = opacity;

         // The recent-projects submenu is disabled as a whole, so no project can be loaded from it
         // during a run.
         this.MainMenu.recentProjectsSubMenu.IsEnabled = idle;
         this.MainMenu.recentProjectsSubMenu.Opacity = opacity;

         // Exit is also disabled while a job runs, so the menu offers no way to quit mid-run.
         this.MainMenu.Exit.IsEnabled = idle;
         this.MainMenu.Exit.Opacity = opacity;

         this.Toolbar.SelectLogStorm.IsEnabled = idle;
         this.Toolbar.SelectLogStorm.Opacity = opacity;
         this.MainMenu.SelectLogStorm.IsEnabled = idle;
         this.MainMenu.SelectLogStorm.Opacity = opacity;

         this.Toolbar.Run.IsEnabled = idle;
         this.Toolbar.Run.Opacity = opacity;
         this.MainMenu.Run.IsEnabled = idle;
         this.MainMenu.Run.Opacity = menuRunOpacity;

         this.Toolbar.Stop.IsEnabled = !idle;
         this.Toolbar.Stop.Opacity = stopOpacity;
         this.MainMenu.Stop.IsEnabled = !idle;
         this.MainMenu.Stop.Opacity = menuStopOpacity;

         this.Toolbar.GTKWave.IsEnabled = idle;
         this.Toolbar.GTKWave.Opacity = opacity;
         this.MainMenu.GTKWave.IsEnabled = idle;
         this.MainMenu.GTKWave.Opacity = opacity;

         this.Toolbar.Decoders.IsEnabled = idle;
         this.Toolbar.Decoders.Opacity = opacity;
         this.MainMenu.Decoders.IsEnabled = idle;
         this.MainMenu.Decoders.Opacity = opacity;
     }

     /// <summary>
     /// Raising DeviceIdle lets handlers attached to this window refresh their decoder state.
     /// </summary>
     public void UpdateDecoders()
     {
         this.RaiseDeviceIdleEvent();
     }

     /// <summary>
     /// Each Executed handler forwards to Commands and sets Handled, so WPF stops routing the
     /// command any further.
     /// </summary>
     private void NewExecuted(object sender, ExecutedRoutedEventArgs e)
     {
         this.commands.New();
         e.Handled = true;
     }

     private void LoadExecuted(object sender, ExecutedRoutedEventArgs e)
     {
         this.commands.Load();
         e.Handled = true;
     }

     private void SaveExecuted(object sender, ExecutedRoutedEventArgs e)
     {
         this.commands.SaveProject();
         e.Handled = true;
     }

     private void SaveAsExecuted(object sender, ExecutedRoutedEventArgs e)
     {
         this.commands.SaveProjectAs();
         e.Handled = true;
     }

     private void SelDevExecuted(object sender, ExecutedRoutedEventArgs e)
     {
         this.commands.SelDev();
         e.Handled = true;
     }

     /// <summary>
     /// This CanExecute handler and the others in this class always report true, so the commands
     /// never disable themselves. Availability during a run is controlled instead by UpdateButton
     /// through IsEnabled.
     /// </summary>
     private void FindCanExecute(object sender, CanExecuteRoutedEventArgs e)
     {
         e.CanExecute = true;
         e.Handled = true;
     }

     private void FindExecuted(object sender, ExecutedRoutedEventArgs e)
     {
         this.commands.Find();
         e.Handled = true;
     }

     private void FindNextCanExecute(object sender, CanExecuteRoutedEventArgs e)
     {
         e.CanExecute = true;
         e.Handled = true;
     }

     private void FindNextExecuted(object sender, ExecutedRoutedEventArgs e)
     {
         this.commands.FindNext();
         e.Handled = true;
     }

     private void FindPreviousCanExecute(object sender, CanExecuteRoutedEventArgs e)
     {
         e.CanExecute = true;
         e.Handled = true;
     }

     private void FindPreviousExecuted(object sender, ExecutedRoutedEventArgs e)
     {
         this.commands.FindPrevious();
         e.Handled = true;
     }

     private void GoToCanExecute(object sender, CanExecuteRoutedEventArgs e)
     {
         e.CanExecute = true;
         e.Handled = true;
     }

     private void GoToExecuted(object sender, ExecutedRoutedEventArgs e)
     {
         this.commands.GoTo();
         e.Handled = true;
     }

     private void RunCanExecute(object sender, CanExecuteRoutedEventArgs e)
     {
         e.CanExecute = true;
         e.Handled = true;
     }

     private void RunExecuted(object sender, ExecutedRoutedEventArgs e)
     {
         this.commands.Run();
         e.Handled = true;
     }

     private void StopCanExecute(object sender, CanExecuteRoutedEventArgs e)
     {
         e.CanExecute = true;
         e.Handled = true;
     }

     private void StopExecuted(object sender, ExecutedRoutedEventArgs e)
     {
         this.commands.Stop();
         e.Handled = true;
     }

     private void GTKWaveCanExecute(object sender, CanExecuteRoutedEventArgs e)
     {
         e.CanExecute = true;
         e.Handled = true;
     }

     /// <summary>
     /// Fills the GTKWave settings from the current state: it clears the decoder, copies the result
     /// directory and takes the sample range from the status label. A label of "-" means no sample
     /// count, so both bounds become "-". Otherwise the range is 1 to N; for example, "5000" gives
     /// a minimum of "1" and a maximum of "5000". ToString throws if the label's Content is null.
     /// </summary>
     public void CfgGtkWave()
     {
         this.configStore.gtkWaveConfig.decoder = null;
         this.configStore.gtkWaveConfig.resultDir = this.configStore.logging.ResultDir;

         string numberOfSamples = this.StatusUC.numberOfSamplesLabel.Content.ToString();
         if (numberOfSamples == "-")
         {
             this.configStore.gtkWaveConfig.minSample = "-";
             this.configStore.gtkWaveConfig.maxSample = "-";
             return;
         }

         this.configStore.gtkWaveConfig.minSample = "1";
         this.configStore.gtkWaveConfig.maxSample = numberOfSamples;
     }

     /// <summary>
     /// The settings are refreshed just before the command runs, so they reflect the sample count
     /// shown at that moment.
     /// </summary>
     private void GTKWaveExecuted(object sender, ExecutedRoutedEventArgs e)
     {
         this.CfgGtkWave();
         this.commands.GTKWave();
         e.Handled = true;
     }

     private void DecodersCanExecute(object sender, CanExecuteRoutedEventArgs e)
     {
         e.CanExecute = true;
         e.Handled = true;
     }

     /// <summary>
     /// Forwards to Commands. Like the other Executed handlers, it marks the event handled to end
     /// routing.
     /// </summary>
     private void DecodersExecuted(object sender, ExecutedRoutedEventArgs e)
     {
         this.commands.Decoders();
         e.Handled = true;
     }
    }
}
