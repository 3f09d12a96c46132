/*
 * Shows the SPI transfers decoded by one decoder for the run selected in the history combo box.
 * Invalidate is the central path. It reads the run's status file, then deletes and re-decodes the
 * bin files when the decoder is modified or no complete pair exists. It then opens an SpiFileCache
 * on output file 1 and binds the list and the data view. Handlers registered on the main window in
 * the constructor are removed in Window_Closed. The running flag ties Run_Click to the idle event
 * so that the newest run gets selected.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Threading;
using LogStormStudio;
using LogStormStudio.Ctrl.OutputFiles;
using LogStormStudio.Decoders.Wnd.SPI;

namespace LogStormStudio.Wnd.SPI
{
	/// <summary>
	/// Interaction logic for SpiMainWnd.xaml
	/// </summary>
	public partial class SpiMainWnd : Window
	{
		/// <summary>
		/// The application main window, which provides commands, configuration, run history and the
		/// events this window listens to.
		/// </summary>
		private MainWnd mw;
		private SpiDisplayControl spiDisplayControl;
		private SpiFileCache spiFileCache;
		private DefinedDecoderSPI definedDecoder;
		/// <summary>
		/// Passed by ref to ReadStatusFile.ReadFile in Invalidate. NrOutputFiles bounds the bin
		/// file loops, and NrOfSamples sets the GTKWave range.
		/// </summary>
		private StatusInfo statusInfo = new StatusInfo();
		/// <summary>
		/// Set by Run_Click and cleared in historyComboBox_SelectLast, so only a run started from
		/// this window moves the selection on the idle event.
		/// </summary>
		private bool running = false;
		/// <summary>
		/// Re-entry guard for Invalidate; every return path inside it resets the flag to false.
		/// </summary>
		private bool invalidating = false;
		private string outputdirName = "";
		private string projectName = "";
		/// <summary>
		/// Set by MakeFileNames and used by the cache and by the CSV export; both stay empty until
		/// Invalidate gets past its selection check.
		/// </summary>
		private string transferFile = "";
		private string dataFile = "";
		private string csvFileName = "";

		// CONSTRUCTOR =============================================
		public SpiMainWnd(DefinedDecoderSPI definedDecoder)
		{
			InitializeComponent();
			mw = (MainWnd)System.Windows.Application.Current.MainWindow;
			this.definedDecoder = definedDecoder;
			this.Title = this.Title + " - Name = " + this.definedDecoder.Name;
			// Starts at the same index as the selection in the main window's runs list.
			historyUC.historyComboBox.SelectedIndex = mw.RunHistory.runsListView.SelectedIndex;
			// Each handler added here is removed in Window_Closed.
			historyUC.historyComboBox.AddHandler(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, new RoutedEventHandler(historyComboBox_SelectionChanged));
			mw.AddHandler(MainWnd.DeviceIdleEvent, new RoutedEventHandler(historyComboBox_SelectLast));
			mw.AddHandler(MainWnd.NewProjectEvent, new RoutedEventHandler(CloseWindow));
			mw.RunHistory.AddHandler(LogStormStudio.Uc.Runs.RunHistoryUC.PopulatedEvent, new RoutedEventHandler(historyComboBox_Populate));

		}

		public void SetOutputDirName(string dirName)
		{
			outputdirName = dirName;
	    }

		public void SetProjectName(string projectName)
		{
			this.projectName = projectName;
		}

		
		// FUNCTIONS ===============================================
		private int DeleteBinFiles(string runDir)
		{
			// Returns 0 on success, SPI_MISSING_HISTORY when no run is selected, or a delete error
			// code after showing a message. It stops at the first failed delete.
			if (historyUC.historyComboBox.SelectedItem == null)
			{
				return ReturnCodes.SPI_MISSING_HISTORY;
			}
			string[] files = Directory.GetFiles(outputdirName + "\\" + runDir); //get all file names
			string decName = this.definedDecoder.Name;
			// For output dir C:\out, run run1, project p, n 2 and decoder D, the path is
			// C:\out\run1\p_2_D_spit.bin. GetFiles returns paths with the same directory prefix,
			// so the exact match works. With NrOutputFiles 0, nothing is deleted.
			for (UInt64 n = 1; n <= statusInfo.NrOutputFiles; n++)
			{
				string fullFileName = outputdirName + "\\" + runDir + "\\" + projectName + "_" + n + "_" + decName + "_spit.bin";
				if (files.Contains(fullFileName))
				{
					try
					{
						File.Delete(fullFileName);                
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
						return ReturnCodes.FILE_SPI_TRANSFER_DELETE_ERROR;
					}
				}
				fullFileName = outputdirName + "\\" + runDir + "\\" + projectName + "_" + n + "_" + decName + "_spid.bin";
				if (files.Contains(fullFileName))
				{
					try
					{
						File.Delete(fullFileName);
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
						return ReturnCodes.FILE_SPI_DATA_DELETE_ERROR;
					}
				}
			}
			return 0;
		}

		private bool MissingBinFiles()
		{
			// Expects a selected run. Returns false as soon as any output number has both files,
			// and true only when none has, including when NrOutputFiles is 0.
			string runDir = historyUC.historyComboBox.SelectedItem.ToString();
			string[] files = Directory.GetFiles(outputdirName + "\\" + runDir); //get all file names
			string decName = this.definedDecoder.Name;
			for (UInt64 n = 1; n <= statusInfo.NrOutputFiles; n++)
			{
				string fullTransferFileName = outputdirName + "\\" + runDir + "\\" + projectName + "_" + n + "_" + decName + "_spit.bin";
				string fullDataFileName = outputdirName + "\\" + runDir + "\\" + projectName + "_" + n + "_" + decName + "_spid.bin";
				if ((files.Contains(fullTransferFileName)) && (files.Contains(fullDataFileName)))
				{
					return false;
				}
			}
			return true;
		}

		private int Decode(string runDir)
		{
			// make and run frame decode progress window
			int decodeResult = 0;
			// Polls the progress window every 10 ms, and the calling thread sleeps meanwhile.
			// Returns -1 when the decode was cancelled, otherwise 0.
			SpiProgressWnd pw = new SpiProgressWnd();
			pw.Go(definedDecoder, projectName, outputdirName, runDir, statusInfo);
			while (pw.IsBusy())
			{
				Thread.Sleep(10);
			}
			// get result
			if (pw.IsCancelled())
			{
				decodeResult = -1;
			}
			return decodeResult;
		}

		private void MakeFileNames()
		{
			// Builds the same path pattern as DeleteBinFiles, fixed to output number 1.
			string runDir = historyUC.historyComboBox.SelectedItem.ToString();
			int n = 1; //for now always load the first output file
			string decName = this.definedDecoder.Name;
			transferFile = outputdirName + "\\" + runDir + "\\" + projectName + "_" + n + "_" + decName + "_spit.bin";
			dataFile = outputdirName + "\\" + runDir + "\\" + projectName + "_" + n + "_" + decName + "_spid.bin";
		}


		public void Invalidate()
		{
			if (invalidating)
			{
				return;
			}
			invalidating = true;
			if (historyUC.historyComboBox.SelectedItem == null)
			{
				invalidating = false;
				return;
			}
			string runDir = historyUC.historyComboBox.SelectedItem.ToString();
			// make status file name
			string statusFile = outputdirName + "\\" + runDir + "\\" + projectName + ".sts";
			// read status file
			ReadStatusFile readStatusFile = new ReadStatusFile();
			// Must come before MissingBinFiles and DeleteBinFiles, which loop up to the
			// NrOutputFiles read here.
			readStatusFile.ReadFile(statusFile, ref statusInfo);
			// delete bin files if dec settings have been modified
			// decode if there are no bin files
			if ((definedDecoder.Modified) || (MissingBinFiles()))
			{
				// If a delete fails, the previous cache and display stay as they were.
				if (DeleteBinFiles(runDir) != 0)
				{
					invalidating = false;
					return;
				}
				if (Decode(runDir) != 0)
				{
					// After a cancelled decode, the partial bin files are removed and the window
					// closes.
					DeleteBinFiles(runDir);
					Close();
					invalidating = false;
					return;
				}
			}
			// make file names
			MakeFileNames();
			// make spi cache
			spiFileCache = new SpiFileCache();
			spiFileCache.SetFiles(ref transferFile, ref dataFile, definedDecoder.SerialLines, definedDecoder.SlaveSelectEnable, definedDecoder.SlaveSelectLines);
			// make list spi display control
			spiDisplayControl = new SpiDisplayControl(ref SpiTransfersListView, ref spiFileCache);
			// Selects and shows the first transfer, or clears the data view when the list is
			// empty.
			if (SpiTransfersListView.listView.Items.Count != 0)
			{
				SpiTransfersListView.listView.SelectedIndex = 0;
				SpiDataView.DataContext = SpiTransfersListView.listView.Items[0];
			}
			else
			{
				SpiDataView.DataContext = null;
			}
			invalidating = false;
		}



		// event handlers
		private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Walks up from the clicked element to its ListViewItem. Clicks outside any item
			// return without changing anything.
			DependencyObject dep = (DependencyObject)e.OriginalSource;

			// iteratively traverse the visual tree
			while ((dep != null) && !(dep is ListViewItem))
			{
				dep = VisualTreeHelper.GetParent(dep);
			}

			SpiTransfer clicked = null;
			if (dep != null)
			{
			  clicked = (SpiTransfer)SpiTransfersListView.listView.ItemContainerGenerator.ItemFromContainer(dep);
              this.SpiDataView.DataContext = clicked;
			}
			else
			{
				return;
			}

			if (dep != null)
			{
				// find bytes list
				ListBox ByteListShow = FindVisualChild<ListBox>(dep);
				if (ByteListShow != null)
				{
					int index = ByteListShow.SelectedIndex;
					if (index >= 0)
					{
						this.SpiDataView.SetSelectedSerialLine(index);
					}
					else
					{
						this.SpiDataView.SetSelectedSerialLine(0);
					}
					
					this.SpiDataView.Redraw();

				}
			}

		}

		childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
		{
			// Searches depth first, testing each child before descending into it. Returns the
			// first match, or null when there is none.
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(obj, i);

				if (child != null && child is childItem)
				{
					return (childItem)child;
				}
				else
				{
					childItem childOfChild = FindVisualChild<childItem>(child);
					if (childOfChild != null)
						return childOfChild;
				}
			}
			return null;
		}





		private void Window_ContentRendered(object sender, EventArgs e)
		{
			// Runs the first load once the window content has rendered.
			Invalidate();
		}

		private void Run_Click(object sender, RoutedEventArgs e)
		{
			running = true;
			mw.commands.Run();
		}


		private void Stop_Click(object sender, RoutedEventArgs e)
		{
			mw.commands.Stop();
		}


		private void GTKWave_Click(object sender, RoutedEventArgs e)
		{
			if (historyUC.historyComboBox.SelectedItem == null)
			{
				return;
			}
			string runDir = historyUC.historyComboBox.SelectedItem.ToString();
			// Uses the configured logging OutputDir rather than outputdirName.
			string outputDir = mw.configStore.logging.OutputDir;
			mw.configStore.gtkWaveConfig.decoder = definedDecoder;
			mw.configStore.gtkWaveConfig.resultDir = outputDir + "\\" + runDir;
			// With no samples, the range is "-" to "-". Otherwise it runs from 1 to NrOfSamples.
			if (statusInfo.NrOfSamples == 0)
			{
				mw.configStore.gtkWaveConfig.minSample = "-";
				mw.configStore.gtkWaveConfig.maxSample = "-";
			}
			else
			{
				// only show output file 1
				mw.configStore.gtkWaveConfig.minSample = "1";
				mw.configStore.gtkWaveConfig.maxSample = statusInfo.NrOfSamples.ToString();
			}
			mw.commands.GTKWave();
		}

		private void ExportAsCsv_Click(object sender, RoutedEventArgs e)
		{
			// make file dialog
			LogStormStudio.Wnd.OokiiDialogs.VistaSaveFileDialog dlg = new LogStormStudio.Wnd.OokiiDialogs.VistaSaveFileDialog();
			dlg.Filter = "Comma Separated Value Files (*.csv)|*.csv|All Files (*.*)|*.*";
			dlg.FileName = csvFileName;
			dlg.DefaultExt = ".csv";
			// ShowDialog returns a nullable bool; the chosen name is kept and offered the next
			// time the dialog opens.
			if (dlg.ShowDialog().Value)
			{
				csvFileName = dlg.FileName;
				LogStormStudio.Decoders.SPI.SpiExportAsCsvFile csvFile = new LogStormStudio.Decoders.SPI.SpiExportAsCsvFile();
				// Exports from the files currently loaded by Invalidate, using the decoder's line
				// settings.
				csvFile.Go(transferFile, dataFile, csvFileName, definedDecoder.SerialLines, definedDecoder.SlaveSelectEnable, definedDecoder.SlaveSelectLines);
			}
		}


		public void historyComboBox_SelectionChanged(object sender, RoutedEventArgs e)
		{
			Invalidate();
		}

		public void historyComboBox_SelectLast(object sender, RoutedEventArgs e)
		{
			if (running)
			{
				// repopulate with past runs
				historyUC.Refresh();
				// Selects the last entry of the refreshed history, then shows it.
				historyUC.historyComboBox.SelectedIndex = historyUC.historyComboBox.Items.Count - 1;
				// show new stuff
				Invalidate();
				running = false;
			}
		}

		public void historyComboBox_Populate(object sender, RoutedEventArgs e)
		{
			// Keeps the previous run selected if it is still in the refreshed history, and
			// otherwise selects the last entry. With no previous selection, the selection is left
			// as Refresh set it.
			string oldItem = (string)historyUC.historyComboBox.SelectedItem;
			historyUC.Refresh();

			if (oldItem != null)
			{
				bool found = false;
				for (int i = 0; i < historyUC.HistoryList.Count; i++)
				{
					if (historyUC.HistoryList[i] == oldItem)
					{
						found = true;
						break;
					}
				}
				if (found)
				{
					historyUC.historyComboBox.SelectedItem = oldItem;
				}
				else
				{
					historyUC.historyComboBox.SelectedIndex = historyUC.historyComboBox.Items.Count - 1;
				}
			}
		}


		
		public void CloseWindow(object sender, RoutedEventArgs e)
		{
			Close();
		}
	   



		private void Window_Closed(object sender, EventArgs e)
		{

			// RemoveHandler matches delegates by equality, so a new delegate for the same method
			// and target removes the one added in the constructor.
			historyUC.historyComboBox.RemoveHandler(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, new RoutedEventHandler(historyComboBox_SelectionChanged));
			mw.RemoveHandler(MainWnd.DeviceIdleEvent, new RoutedEventHandler(historyComboBox_SelectLast));
			mw.RemoveHandler(MainWnd.NewProjectEvent, new RoutedEventHandler(CloseWindow));
			mw.RunHistory.RemoveHandler(LogStormStudio.Uc.Runs.RunHistoryUC.PopulatedEvent, new RoutedEventHandler(historyComboBox_Populate));
 
		}
	}


 }
