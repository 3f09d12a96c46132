/*
 * Coordinates a logging job between the GUI and the LogCore server process. The constructor starts
 * the server, watches it for crashes and opens named pipes, which it wraps in a command encoder
 * and a message dispatcher. Commands go out through cmdEnc. State words come back through msgDisp
 * handlers and are marshalled onto the UI dispatcher, which then updates the status bar, the
 * buttons and the result views. Result files are named per output file number, and SetFiles or
 * ChangeFiles point the sample, run and overflow caches at them. StartDisplayControl builds
 * display controls over those caches, and Clear tears them down again.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

using LogStormStudio.Ctrl.PrjFile;
using LogStormStudio.Ctrl.OutputFiles;
using LogStormStudio.Ctrl.NamedPipes.CmdEnc;
using LogStormStudio.Ctrl.NamedPipes.MsgDisp;

namespace LogStormStudio.Ctrl
{
  public class MainCtrl
  { 
    /// <summary>
    /// Job phases carried in the low byte of the state word; SetState turns each one into
    /// status-bar text.
    /// </summary>
    private const uint STATE_IDLE = 0;
    private const uint STATE_PREFETCH = 1;
    private const uint STATE_WAIT_START = 2;
    private const uint STATE_RUNNING = 3; 
    private const uint STATE_POSTFETCH = 4;
    private const uint STATE_DOWNLOADING = 5;

    /// <summary>
    /// Flags carried in the second byte of the state word and tested by StateChanged.
    /// </summary>
    private const uint STATUS_FILE_UPDATED = 0x100;
    private const uint DEVICE_DISCONNECTED = 0x200;

    private MainWnd mw;

    public LogStormStudio.Uc.ConfigGroups.ConfigGroupsWnd configGroupsWnd;

    public LogStormStudio.Uc.Result.SampleUC sampleUC;
    public LogStormStudio.Uc.Result.GroupUC groupUC;
    public LogStormStudio.Uc.Result.RunUC runUC;
    // Overflows
    public LogStormStudio.Uc.Result.OverflowUC overflowUC;
    public LogStormStudio.Uc.Result.SelectOutputFileUC selectOutputFileUC;
    // Status
    private LogStormStudio.Uc.Status.StatusUC statusUC;

    // display controls
    private DisplayControlSample displayControlSample;
    private DisplayControlRun displayControlRun;
    private DisplayControlOverflow displayControlOverflow;
    public DisplayControlStatus displayControlStatus;
    private DisplayControlSelectOutputFile displayControlSelectOutputFile;
    public DisplayControlGroups displayControlGroups;

    /// <summary>
    /// Caches over the current output file; they are created once in the constructor and re-pointed
    /// at new files, not recreated.
    /// </summary>
    public LogStormStudio.Ctrl.OutputFiles.FileCacheSample fileCacheSample;
    private LogStormStudio.Ctrl.OutputFiles.FileCacheRun fileCacheRun;
    private LogStormStudio.Ctrl.OutputFiles.FileCacheOverflow fileCacheOverflow;

    /// <summary>
    /// Full paths built by MakeFilesNames; they stay empty until SetFiles, ChangeFiles or
    /// RenameResultDir runs.
    /// </summary>
    private String sampleFile = "";
    private String runFile = "";
    private String overflowFile = "";
    private String statusFile = "";

    // Start then kill
    private LogCoreStartup logCoreStartup;

    // watch LogCoreServer.exe
    private CrashDetection crashDetection;

    // Communication with LogCore
    private NamedPipes.NamedPipes namedPipes;
    public CmdEnc cmdEnc;
    public MsgDisp msgDisp;
 

    // searching
    public LogStormStudio.Wnd.Search.Find findWnd;
    public LogStormStudio.Wnd.Search.GoTo goToWnd;
    public LogStormStudio.Wnd.GTKWave.GTKWave gTKWave;

    // Debug Output
    public Wnd.Debug.DebugMmrRdWr debugMmrRdWr;

    /// <summary>
    /// Current output file number, treated as 1-based by GetSampleOffsetInFile.
    /// </summary>
    private uint outputFileNr;

    private uint State;
    /// <summary>
    /// Last state byte that StateChanged acted on; it starts at 0, which equals STATE_IDLE, so a
    /// first idle report changes nothing.
    /// </summary>
    private uint lastStateBits;
    /// <summary>
    /// Set by Start; StateChanged passes it as the "all" flag when a file-updated report arrives.
    /// </summary>
    private Boolean updateLists;

    public MainCtrl(ref LogStormStudio.Uc.Result.SampleUC sampleUC,
      ref LogStormStudio.Uc.Result.RunUC runUC,
      ref LogStormStudio.Uc.Result.OverflowUC overflowUC,
      ref LogStormStudio.Uc.Result.GroupUC groupUC,
      ref LogStormStudio.Uc.Result.SelectOutputFileUC selectOutputFileUC,
      ref LogStormStudio.Uc.Status.StatusUC statusUC)
    { 
      // Taken from the application's main window, so this object must be created only after that
      // window is set.
      mw = (MainWnd)App.Current.MainWindow;

      // Puts the status text and buttons into the same idle form that StateChanged restores when a
      // job ends.
      SetState(STATE_IDLE);
      mw.UpdateButton(true);

      // Uc
      configGroupsWnd = new LogStormStudio.Uc.ConfigGroups.ConfigGroupsWnd( );

      this.sampleUC = sampleUC;
      this.groupUC = groupUC;
      this.runUC = runUC;
      this.overflowUC = overflowUC;
      this.selectOutputFileUC = selectOutputFileUC;
      this.statusUC = statusUC;       
     
      fileCacheSample = new FileCacheSample();
      fileCacheRun = new FileCacheRun();
      fileCacheOverflow = new FileCacheOverflow();

      // Only the low 32 bits of the tick count are kept; the same value goes to the server
      // startup, the crash detection and the pipe initialisation.
      UInt32 ticks = (UInt32)DateTime.Now.Ticks;

      logCoreStartup = new LogCoreStartup();
      // A non-zero result is a failure; the window is closed and construction stops, so the pipe,
      // encoder and dispatcher fields stay null.
      if (logCoreStartup.Run(ticks) != 0)
      {
        mw.Close();
        return;
      }
      crashDetection = new CrashDetection(ticks);
      

      namedPipes = new LogStormStudio.Ctrl.NamedPipes.NamedPipes();
      if (namedPipes.Init(ticks) != 0)
      {
        mw.Close();
        return;
      }

      cmdEnc = new CmdEnc( ref namedPipes);
      msgDisp = new MsgDisp(ref namedPipes);
      // Must follow the creation of cmdEnc and msgDisp, because both are handed to the crash
      // watcher.
      crashDetection.Start(mw.Dispatcher, cmdEnc, msgDisp);


      findWnd = new Wnd.Search.Find(  );
      goToWnd = new Wnd.Search.GoTo( );
      gTKWave = new Wnd.GTKWave.GTKWave(ref groupUC);
      debugMmrRdWr = new Wnd.Debug.DebugMmrRdWr();

      // Handlers are attached last, once every field they touch exists.
      msgDisp.msgGetStateHandler.handler += StateChanged;
      msgDisp.msgExtStateHandler.handler += ExternalChanged;
      
    }

    /// <summary>
    /// Closes the sub windows first, then stops crash detection, then asks the server to exit. If
    /// the message thread does not stop, the server process is killed. The pipes are released only
    /// after that, and the handlers are detached at the end.
    /// </summary>
    public void Exit()
    {
      // Close sub windows
      configGroupsWnd.ForceClose();
      findWnd.ForceClose();
      goToWnd.ForceClose();
      gTKWave.ForceClose();
      debugMmrRdWr.ForceClose();
 
      // Stop watching file LogCoreServer.exe
      crashDetection.Stop();
      // Send exit to LogCoreServer
      
      if (cmdEnc != null)
      {
        cmdEnc.ExitApp();
        if (!msgDisp.StopMsgThread())
        {
          // not exited gracefully? - Kill LogCoreServer.exe
          logCoreStartup.KillApp();
        }
      }

      if (namedPipes != null)
      {
        namedPipes.DeInit();
      }

      msgDisp.msgExtStateHandler.handler -= ExternalChanged;
      msgDisp.msgGetStateHandler.handler -= StateChanged;

    }

    /// <summary>
    /// Builds the paths from the result directory, which is re-read from the run history and stored
    /// back into the logging config. For example, with project "Proj" and file 3 the paths are
    /// "&lt;dir&gt;\Proj_3.dat", ".run" and ".ofw"; the status file "&lt;dir&gt;\Proj.sts" carries
    /// no number.
    /// </summary>
    private void MakeFilesNames(uint outputFileNr)
    {
      this.outputFileNr = outputFileNr;

      mw.configStore.logging.ResultDir = mw.RunHistory.GetResultDir( );
      sampleFile = mw.configStore.logging.ResultDir + "\\" + mw.registry.ProjectName + "_" + outputFileNr + ".dat";
      runFile = mw.configStore.logging.ResultDir + "\\" + mw.registry.ProjectName + "_" + outputFileNr + ".run";
      overflowFile = mw.configStore.logging.ResultDir + "\\" + mw.registry.ProjectName + "_" + outputFileNr + ".ofw";
      statusFile = mw.configStore.logging.ResultDir + "\\" + mw.registry.ProjectName + ".sts";
    }

    /// <summary>
    /// Rebuilds the names for the current file number under the newly read result directory. It
    /// needs displayControlStatus, so StartDisplayControl must have run.
    /// </summary>
    public void RenameResultDir()
    {
      SetFiles(outputFileNr);
      displayControlStatus.SetStatusFileName(ref statusFile);
    }

    /// <summary>
    /// Only re-points the three caches. Unlike ChangeFiles, it sets no size or index and clears
    /// nothing.
    /// </summary>
    public void SetFiles(uint outputFileNr)
    {
      this.outputFileNr = outputFileNr;
      MakeFilesNames(outputFileNr);

      fileCacheSample.SetFile(ref sampleFile);
      fileCacheRun.SetFile(ref runFile);
      fileCacheOverflow.SetFile(ref overflowFile);

    }

    /// <summary>
    /// The sample control must be built before the groups control, which reuses its sample list and
    /// file cache provider.
    /// </summary>
    public void StartDisplayControl()
    {
      displayControlSample = new DisplayControlSample(ref sampleUC, ref fileCacheSample);
      displayControlRun = new DisplayControlRun(ref runUC, ref fileCacheRun);
      displayControlOverflow = new DisplayControlOverflow(ref overflowUC, ref fileCacheOverflow);
      displayControlStatus = new DisplayControlStatus(ref statusUC, ref statusFile);
      displayControlSelectOutputFile = new DisplayControlSelectOutputFile(ref displayControlStatus, ref selectOutputFileUC);
      displayControlGroups = new DisplayControlGroups(ref sampleUC, ref groupUC, ref displayControlSample.sampleList, ref displayControlSample.fileCacheProvider);
    }

    /// <summary>
    /// "all" refreshes every control. "status" and "outputFileSelect" refresh only those two even
    /// when "all" is false. Controls not yet built, or removed by Clear, are skipped.
    /// </summary>
    public void Invalidate(Boolean all, Boolean status, Boolean outputFileSelect)
    {
      if ((displayControlSample != null) && (all == true))
      {
        displayControlSample.Invalidate();
      }
      if ((displayControlRun != null) && (all == true))
      {
        displayControlRun.Invalidate();
      }
      if ((displayControlOverflow != null) && (all == true))
      {
        displayControlOverflow.Invalidate();
      }
      if ((displayControlStatus != null) && ((all == true) || (status == true)))
      {
        displayControlStatus.Invalidate();
      }
      if ((displayControlSelectOutputFile != null) && ((all == true) || (outputFileSelect == true)))
      {
        displayControlSelectOutputFile.Invalidate();
      }
      if ((displayControlGroups != null) && (all == true))
      {
        displayControlGroups.Invalidate();
      }
    }

    /// <summary>
    /// After this the display controls are null, so StartDisplayControl must run again before
    /// ChangeFiles or RenameResultDir.
    /// </summary>
    public void Clear()
    {
      fileCacheSample.Clear();
      fileCacheRun.Clear();
      fileCacheOverflow.Clear();

      if (displayControlSample != null) displayControlSample.Clear();
      if (displayControlRun != null) displayControlRun.Clear();
      if (displayControlOverflow != null) displayControlOverflow.Clear();
      if (displayControlStatus != null) displayControlStatus.Clear();
      if (displayControlSelectOutputFile != null) displayControlSelectOutputFile.Clear();
      if (displayControlGroups != null) displayControlGroups.Clear(false);

      displayControlSample = null;
      displayControlRun = null;
      displayControlOverflow = null;
      displayControlStatus = null;
      displayControlSelectOutputFile = null;
      displayControlGroups = null;
    }

    /// <summary>
    /// Unit 2 multiplies by 1000, 1 by a million and 0 by a billion; the product is kept in a ulong,
    /// as e.g. 5 in unit 0 does not fit a uint.
    /// </summary>
    public ulong MakeFileSize()
    {
      MainWnd mw = (MainWnd)App.Current.MainWindow;

      // An unrecognised unit leaves the configured count unchanged; for example, 5 in the Msamples
      // unit becomes 5,000,000.
      ulong fileSize = mw.configStore.logging.SplitSize;

      switch (mw.configStore.logging.SplitSizeUnit)
      {
        case Configuration.Logging.SPLIT_SIZE_UNIT_KSAMPLES: { fileSize = fileSize * 1000; break; }
        case Configuration.Logging.SPLIT_SIZE_UNIT_MSAMPLES: { fileSize = fileSize * 1000000; break; }
        case Configuration.Logging.SPLIT_SIZE_UNIT_GSAMPLES: { fileSize = fileSize * 1000000000; break; }
      }
      return fileSize;
    }
    
    /// <summary>
    /// Subtracts the samples held by the earlier files. For example, with 1,000,000 samples per
    /// file, file 3 and global offset 2,500,123, the result is 500,123.
    /// </summary>
    public uint GetSampleOffsetInFile(UInt64 Offset)
    {
      return (uint)(Offset - (MakeFileSize() * (outputFileNr-1)));
    }

    /// <summary>
    /// Switches every cache to another output file, then empties and redraws the sample, run and
    /// overflow views and redraws the groups view. The display controls are used without null
    /// checks, so they must already exist.
    /// </summary>
    public void ChangeFiles(uint outputFileNr)
    {
      MakeFilesNames(outputFileNr);

      ulong fileSize = MakeFileSize();

      fileCacheSample.SetFile(ref sampleFile);
      fileCacheSample.SetMaxSampleFileSize(fileSize);
      fileCacheSample.SetFileIndex(outputFileNr);

      fileCacheRun.SetFile(ref runFile);
      fileCacheRun.SetMaxSampleFileSize(fileSize);
      fileCacheRun.SetFileIndex(outputFileNr);

      fileCacheOverflow.SetFile(ref overflowFile);
      fileCacheOverflow.SetMaxSampleFileSize(fileSize);
      fileCacheOverflow.SetFileIndex(outputFileNr);

      fileCacheSample.Clear();
      displayControlSample.Clear();
      displayControlSample.Invalidate();

      fileCacheRun.Clear();
      displayControlRun.Clear();
      displayControlRun.Invalidate();

      fileCacheOverflow.Clear();
      displayControlOverflow.Clear();
      displayControlOverflow.Invalidate();

      displayControlGroups.Invalidate();
    }

    /// <summary>
    /// If the config fails validation, nothing is sent to the server. Otherwise the views are
    /// emptied but the caches are left as they are, and the job is started.
    /// </summary>
    public void Start()
    {
      LogStormStudio.Ctrl.Configuration.CheckConfig checkConfig = new LogStormStudio.Ctrl.Configuration.CheckConfig();
      if (checkConfig.IsValid(ref mw.configStore) == false)
      {
        return;
      }    

      mw.statusBar.ProgressCtrl.StartTimer();

      MainWnd.Output.Write("Job running...\n");
 
      mw.UpdateButton(false);

      if (displayControlSample != null) displayControlSample.Clear();
      if (displayControlRun != null) displayControlRun.Clear();
      if (displayControlOverflow != null) displayControlOverflow.Clear();
      if (displayControlStatus != null) displayControlStatus.Clear();
      if (displayControlGroups != null) displayControlGroups.Clear(true);

      cmdEnc.Start();
      updateLists = true;
    }

    /// <summary>
    /// The status text and buttons are left as they are; they are reset when StateChanged later
    /// sees the idle state.
    /// </summary>
    public void Stop()
    {
      mw.statusBar.ProgressCtrl.StopTimer();

      MainWnd.Output.Write("Job stopped, downloading data...\n");

      cmdEnc.Stop();
    }

    public void GTKWave()
    {
      // Limits the wave view to the configured minimum and maximum sample before the decoder is
      // set and the window is shown.
      mw.mainCtrl.gTKWave.SetMinMax(mw.configStore.gtkWaveConfig.minSample, mw.configStore.gtkWaveConfig.maxSample);
      mw.mainCtrl.gTKWave.SetDecoder();
      mw.mainCtrl.gTKWave.MakeVisible();
     
    }

    public void Decoders()
    {
      LogStormStudio.Decoders.Wnd.DecodersListWnd decodersListWnd = new LogStormStudio.Decoders.Wnd.DecodersListWnd();
      // Modal; the call returns only after the decoder list window closes.
      decodersListWnd.ShowDialog();

    }

    private void OnStatusFileChanged(object source, FileSystemEventArgs e)
    {
    }

    public void StateChanged(uint State)
    {

      // The state change callback will run in a message pump thread not in the GUI thread so use the dispatcher to handle the callback.
      Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(

        delegate()
        {

          // The state word is split into three parts. For example, 0x00030103 gives state 3
          // (running), status 0x100 (file updated) and 3 overflows.
          uint stateBits = State & 0xFF;
          uint statusBits = State & 0xFF00;
          uint overflows = (State & 0xFFFF0000) >> 16;

          // Work is done only on a change of state, so repeated reports of the same phase do not
          // repeat output or button changes.
          if (stateBits != lastStateBits)
          { 
            SetState(stateBits);

            if (stateBits == STATE_DOWNLOADING)
            {
              MainWnd.Output.Write("Downloading data...\n");
            }
            else if (stateBits == STATE_IDLE)
            {
              mw.statusBar.ProgressCtrl.StopTimer();

              MainWnd.Output.Write("Job done.\n");
              mw.UpdateButton(true);
              mw.UpdateDecoders();
            }

            lastStateBits = stateBits;
          }

          if ((statusBits & STATUS_FILE_UPDATED) != 0)
          {
            // While updateLists is true, every list is refreshed; otherwise only the status and
            // output-file views are.
            mw.mainCtrl.Invalidate(updateLists, true, true);
            if (updateLists == true)
            {
              int runCount = this.runUC.runListView.Items.Count;
            }
            mw.RunHistory.Populate(true);
          }
          if ((statusBits & DEVICE_DISCONNECTED) != 0)
          {
            // A disconnect clears the selected device name before the window is told the device is
            // gone.
            mw.registry.SelectedDevice = "";
            mw.DeviceConnected(false);
          }

          // A zero count leaves the label showing its previous value.
          if (overflows != 0)
          {
            mw.mainCtrl.statusUC.overflowsLabel.Content = overflows.ToString();
          }
      }));
                 
    }
    
    public void ExternalChanged(uint State)
    {
      // The state change callback will run in a message pump thread not in the GUI thread so use the dispatcher to handle the callback.
      Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(

        delegate()
        {

          String message = "";
          String caption = "";
          Boolean showWarning = false;

          // Bit 0 of the external state word means no external clock was detected.
          showWarning = (State & 1) != 0;
  
          if ((State & 1) != 0)
          {
            // Stop sends the stop command and writes its own message before the abort is reported.
            // lastStateBits is not changed here, so a later idle report from the server still runs
            // the idle branch in StateChanged.
            Stop();
            MainWnd.Output.Write("Job aborted.\n");
            SetState(STATE_IDLE);
            mw.statusBar.ProgressCtrl.StopTimer();
            mw.UpdateButton(true);

            caption = "External Clock Error";
            message = "External clock not detected."; 
            message += "\nAborting job...";
          }       

          if (showWarning == true)
          {
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
          }

      }));
    }

    /// <summary>
    /// Values outside the six phases are stored but leave the status text unchanged.
    /// </summary>
    private void SetState(uint State)
    {
      this.State = State;
      switch (State)
      {
        case STATE_IDLE: { mw.statusBar.statusTextBlock.Text = "Idle"; break; }
        case STATE_PREFETCH: { mw.statusBar.statusTextBlock.Text = "Pre-fetching"; break; }
        case STATE_WAIT_START: { mw.statusBar.statusTextBlock.Text = "Waiting start event"; break; }
        case STATE_RUNNING: { mw.statusBar.statusTextBlock.Text = "Running"; break; }
        case STATE_POSTFETCH: { mw.statusBar.statusTextBlock.Text = "Post-fetching"; break; }
        case STATE_DOWNLOADING: { mw.statusBar.statusTextBlock.Text = "Downloading data"; break; }
      }
    }

    public Boolean IsIdle()
    {
      return (State == STATE_IDLE);
    }

   
    /// <summary>
    /// Sample and group searches build a fresh finder over the sample file on each call. Run and
    /// overflow searches are left to the control itself. Any other object type gives -1.
    /// </summary>
    public int Find(Object obj, String property, String value, Wnd.Search.Find.FindCfgStruct findCfg)
    {
      if (obj is LogStormStudio.Uc.Result.SampleUC)
      {
        Wnd.Search.FindInSamples findInSamples = new Wnd.Search.FindInSamples();
        findInSamples.SetFile(sampleFile, ref sampleUC.sampleListView);
        return findInSamples.Find(value, property, findCfg.SearchUp, findCfg.MatchWholeWord, findCfg.WrapAround);
      }

      if (obj is LogStormStudio.Uc.Result.RunUC)
      {
        return ((LogStormStudio.Uc.Result.RunUC)obj).Find(property, value, findCfg);
      }

      if (obj is LogStormStudio.Uc.Result.OverflowUC)
      {
        return ((LogStormStudio.Uc.Result.OverflowUC)obj).Find(property, value, findCfg);
      }
       
      // groups
      if (obj is LogStormStudio.Uc.Result.GroupUC)
      {
        LogStormStudio.Wnd.Search.FindInGroups findInGroups = new LogStormStudio.Wnd.Search.FindInGroups();
        findInGroups.SetFile(sampleFile, ref groupUC.filteredSamplesListView);
        return findInGroups.Find(value, property, findCfg.SearchUp, findCfg.MatchWholeWord, findCfg.WrapAround);
      }

      return -1;
    }

    /// <summary>
    /// Every known result control handles the jump itself; any other object type gives -1.
    /// </summary>
    public int GoTo(Object obj, uint lineNr)
    {
      if (obj is LogStormStudio.Uc.Result.SampleUC)
      {
        return ((LogStormStudio.Uc.Result.SampleUC)obj).GoTo(lineNr);
      }

      if (obj is LogStormStudio.Uc.Result.RunUC)
      {
        return ((LogStormStudio.Uc.Result.RunUC)obj).GoTo(lineNr);
      }

      if (obj is LogStormStudio.Uc.Result.OverflowUC)
      {
        return ((LogStormStudio.Uc.Result.OverflowUC)obj).GoTo(lineNr);
      }

      if (obj is LogStormStudio.Uc.Result.GroupUC)
      {
        return ((LogStormStudio.Uc.Result.GroupUC)obj).GoTo(lineNr);
      }

      return -1;
    }  
  }
}
