/*
 * Shows the result of one SPI decoder on one capture run. Invalidate reads the run's status file
 * and runs the decoder again through a progress window when the decoder was modified or no output
 * file number has both of its .bin files. It then opens the transfer (_spit) and data (_spid)
 * files of output file 1 in a new SpiFileCache and binds the transfer list's selected item to the
 * data view. SetRunDirName and SetProjectName must be called before Invalidate, because every path
 * is built as runDir\project_n_decoder_spit.bin or _spid.bin. The buttons open GTKWave, edit the
 * decoder and then invalidate again, export CSV, or force a fresh decode.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using LogStormStudio.Ctrl.OutputFiles;
using LogStormStudio.Decoders.SPI;
using LogStormStudio.Decoders.Wnd.SPI;
using LogStormStudio.Uc.Output;
using LogStormStudio.Wnd.OokiiDialogs;

namespace LogStormStudio.Wnd.SPI
{
	/// <summary>
	/// Interaction logic for SpiMainUC.xaml
	/// </summary>
	public partial class SpiMainUC : UserControl
	{
		MainWnd mw;
		SpiDisplayControl spiDisplayControl;
		SpiFileCache spiFileCache;
		/// <summary>
		/// Filled from the .sts file by Invalidate; its NrOutputFiles sets the file loops and its
		/// NrOfSamples sets the GTKWave range.
		/// </summary>
		StatusInfo statusInfo = new StatusInfo();
		OutputUC outputUC = MainWnd.Output;
		String runDir = "";
		String projectName = "";
		String transferFile = "";
		String dataFile = "";
		DefinedDecoderSPI definedDecoder;
		/// <summary>
		/// Re-entrancy guard for Invalidate, cleared on every return path after it has been set.
		/// </summary>
		bool invalidating = false;
		/// <summary>
		/// Last CSV path chosen, used to prefill the next save dialog.
		/// </summary>
		String csvFileName = "";

		public SpiMainUC(ref DefinedDecoderSPI definedDecoder)
		{
			InitializeComponent();

			mw = (MainWnd)Application.Current.MainWindow;

			this.definedDecoder = definedDecoder;

			selectedDecoderTextBox.Text = definedDecoder.Name;

			// select the first transfer as soon as the listview gets items
			((INotifyCollectionChanged)this.SpiTransfersListView.listView.Items).CollectionChanged += new NotifyCollectionChangedEventHandler(listView_CollectionChanged);
		}

		public void SetRunDirName(String dirName)
		{
			int index;
			
			runDir = dirName;

			// For example, "C:\runs\run_3" shows "run_3"; a name without a backslash is shown
			// whole.
			index = runDir.LastIndexOf("\\");	
			if (index!=-1)
			{
				historyItemTextBox.Text = runDir.Substring(index+1);	
			}
			else
			{
				historyItemTextBox.Text = dirName;
			}
		}

		public void SetProjectName(String name)
		{
			projectName = name;
		}

		/// <summary>
		/// Deletes, for each output file number from 1 to NrOutputFiles, whichever of the two .bin
		/// files exists. On the first failed delete it shows the error and returns that file kind's
		/// error code, leaving later files in place; otherwise it returns 0. Contains compares
		/// exact strings, so each built name must match the form in which Directory.GetFiles
		/// returns paths for runDir.
		/// </summary>
		private int DeleteBinFiles(String runDir)
		{
			String[] filePaths = Directory.GetFiles(runDir);
			String decoderName = definedDecoder.Name;
			for (UInt64 outputFileNr = 1; outputFileNr<=statusInfo.NrOutputFiles; outputFileNr++)
			{
				String fileName;
				fileName = runDir + "\\" + projectName + "_" + outputFileNr + "_" + decoderName + "_spit" + ".bin";
				if (filePaths.Contains(fileName))
				{
					try
					{
						System.IO.File.Delete(fileName);
					}
					catch (Exception e)
					{
						MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
						return ReturnCodes.FILE_SPI_TRANSFER_DELETE_ERROR;
					}
				}
				fileName = runDir + "\\" + projectName + "_" + outputFileNr + "_" + decoderName + "_spid" + ".bin";
				if (filePaths.Contains(fileName))
				{
					try
					{
						System.IO.File.Delete(fileName);
					}
					catch (Exception e)
					{
						MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
						return ReturnCodes.FILE_SPI_DATA_DELETE_ERROR;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Returns false as soon as any one output file number has both files. It returns true only
		/// when none does, which includes the case where NrOutputFiles is 0.
		/// </summary>
		private bool MissingBinFiles()
		{
			String[] filePaths = Directory.GetFiles(runDir);
			String decoderName = definedDecoder.Name;
			for (UInt64 outputFileNr = 1; outputFileNr<=statusInfo.NrOutputFiles; outputFileNr++)
			{
				String fileName_trans, fileName_data;
				fileName_trans = runDir + "\\" + projectName + "_" + outputFileNr + "_" + decoderName + "_spit" + ".bin";
				fileName_data = runDir + "\\" + projectName + "_" + outputFileNr + "_" + decoderName + "_spid" + ".bin";
				if (filePaths.Contains(fileName_trans) && filePaths.Contains(fileName_data))
				{
					return false;
				}
			}
			return true;
		}

		private int Decode(String runDir)
		{
			int result=0;

			// start and wait until decoding has finished
			var spiProgressWnd = new SpiProgressWnd();
			spiProgressWnd.Go(definedDecoder, projectName,"", runDir, statusInfo);
			// Polls every 10 ms and blocks the calling thread until the progress window reports
			// that it is no longer busy.
			while(spiProgressWnd.IsBusy())
			{
				System.Threading.Thread.Sleep(10);
			}
			if (spiProgressWnd.IsCancelled())
			{
				result = -1;
			}
			return result;
		}

		/// <summary>
		/// Only output file 1 is opened for display.
		/// </summary>
		private void MakeFileNames()  // grep: .._sp[it|id].bin 
		{
			// file numbering starts with nr 1
			int outputFileNr = 1;
			//
			String decoderName = definedDecoder.Name;
			//
			transferFile = runDir + "\\" + projectName + "_" + outputFileNr + "_" + decoderName + "_spit" +   ".bin";
			dataFile =     runDir + "\\" + projectName + "_" + outputFileNr + "_" + decoderName + "_spid" +   ".bin";
		}

		public void Invalidate()
		{	
			ReadStatusFile readStatusFile = new ReadStatusFile();

			if (invalidating == true)
			{
				// protect against calling invalidate multiple times at the same time
				// e.g. causes multiple instances of progress window running at the same time
				return;
			}
			invalidating = true;

			// Must come before MissingBinFiles and DeleteBinFiles, which loop on the NrOutputFiles
			// this read fills in.
			readStatusFile.ReadFile(runDir + "\\" + projectName + ".sts", ref statusInfo);

			// invalidate binary files "_sp[it|id].bin" 
			var text = "Running SPI decoder \"" + definedDecoder.Name + "\" on \"" + historyItemTextBox.Text + "\"...";

			// The result word, "failed!", "cancelled." or "done.", is written after this text to
			// complete the line.
			outputUC.Write(text);
			if (definedDecoder.Modified == true || MissingBinFiles() == true)
			{
				if (DeleteBinFiles(runDir) != 0)
				{
					invalidating = false;
					outputUC.Write("failed!\n");
					return;
				}
				if (Decode(runDir) != 0)
				{
					// Files from a cancelled run are removed, so the next Invalidate finds them
					// missing and decodes again.
					DeleteBinFiles(runDir);
					invalidating = false;
					outputUC.Write("cancelled.\n");
					return;
				}
			}
			outputUC.Write("done.\n");
			//
			MakeFileNames();
			// 
			spiFileCache = new SpiFileCache();
			// A new cache and display control are made on every invalidation and replace the
			// previous ones.
			spiFileCache.SetFiles(ref transferFile, ref dataFile, definedDecoder.SerialLines, definedDecoder.SlaveSelectEnable, definedDecoder.SlaveSelectLines);
			// before the list gets items: selecting the first one redraws the data view
			SpiDataView.SetSerialLines(definedDecoder.SerialLines);
			//
			spiDisplayControl = new SpiDisplayControl(ref SpiTransfersListView, ref spiFileCache);
			//
			// make relationship between listview and data display
			Binding binding = new Binding();
			binding.Source = this.SpiTransfersListView.listView;
			binding.Path = new PropertyPath("SelectedItem");
			// Both views take the list's SelectedItem as their DataContext, so changing the
			// selection updates the data view.
			SpiTransfersListView.SetBinding(ListView.DataContextProperty, binding);
			SpiDataView.SetBinding(ListView.DataContextProperty, binding);

			invalidating = false;
		}

		/// <summary>
		/// Walks up from the clicked element to its ListViewItem and shows that transfer in the
		/// data view. It then takes the selected index of the first ListBox inside the row as the
		/// serial line to show, using 0 when nothing is selected. A click outside any row does
		/// nothing.
		/// </summary>
		private void UC_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			DependencyObject parent = (DependencyObject)e.OriginalSource;
			while (parent != null && !(parent is ListViewItem))
			{
				try
				{
					parent = VisualTreeHelper.GetParent(parent);
				}
				catch
				{
					// VisualTreeHelper.GetParent throws for elements that are not visuals, such as
					// text content, and that case is treated as a click outside any row.
					return; // not found
				}
			}

			SpiTransfer item=null;
			if (parent != null)
			{
				item = (SpiTransfer)SpiTransfersListView.listView.ItemContainerGenerator.ItemFromContainer(parent);
				SpiDataView.DataContext = item;
			}
			else
			{
				// not on a listview line
				return ;
			}

			if (parent != null)
			{
				//get the data lines listbox
				var container = FindVisualChild<ListBox>(parent);
				if (container != null)
				{
					int index = container.SelectedIndex;
					SpiDataView.SetSelectedSerialLine(index < 0 ? 0 : index);
					// refresh
					SpiDataView.Redraw();
					return ;
				}
			}
		}

		// Helper method to look for a control
		private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
		{
			// Search immediate children
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(obj, i);

				if (child != null && child is childItem)
					return (childItem)child;

				else
				{
					childItem childOfChild = FindVisualChild<childItem>(child);

					if (childOfChild != null)
						return childOfChild;
				}
			}
			return null;
		}

		private void listView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only fills an empty selection, so items added later do not move a selection the user
			// made.
			if (SpiTransfersListView.listView.Items.Count > 0 && SpiTransfersListView.listView.SelectedIndex == -1)
			{
				SpiTransfersListView.listView.SelectedIndex = 0;
			}
		}

		private void openWavesButton_Click(object sender, RoutedEventArgs e)
		{
			var configStore = mw.configStore;
			// pass parameters to command
			configStore.gtkWaveConfig.decoder = definedDecoder;
			configStore.gtkWaveConfig.resultDir = runDir;
			// With no samples the range is "-" to "-"; otherwise it runs from "1" to the count,
			// for example "1" to "5000".
			if (statusInfo.NrOfSamples == 0)
			{
				configStore.gtkWaveConfig.minSample = "-";
				configStore.gtkWaveConfig.maxSample = "-";
			}
			else
			{
				configStore.gtkWaveConfig.minSample = "1";
				configStore.gtkWaveConfig.maxSample = statusInfo.NrOfSamples.ToString();
			}
			// execute command
			mw.commands.GTKWave();
		}

		private void editDecoderButton_Click(object sender, RoutedEventArgs e)
		{
			DecoderSpiCfgWnd decoderSpiCfgWnd = new DecoderSpiCfgWnd(null);

			decoderSpiCfgWnd.SetNrOfProbes(mw.configStore.nrOfProbes);
			decoderSpiCfgWnd.SetDecoder(definedDecoder);
			
			// open decoder dialog
			decoderSpiCfgWnd.ShowDialog();
			if (decoderSpiCfgWnd.Done())
			{
				// get old,new names
				String oldName = definedDecoder.Name;
				DefinedDecoderSPI newDecoder = new DefinedDecoderSPI();
				// Nothing changes unless the dialog finished, the new decoder was read with result
				// 0, and it differs from the current one.
				if (decoderSpiCfgWnd.GetDecoder(ref newDecoder) == 0 && definedDecoder.IsSame(newDecoder)==false)
				{
					// decoder has been edited!
					definedDecoder.Copy(newDecoder);
					Invalidate();
					// Other windows are marked out of date under the old name, because they still
					// know the decoder by that name until the rename below.
					mw.decoderWndMgmt.OutOfDateWndsUsing(oldName);
					//
					outOfDateGrid.Visibility = Visibility.Hidden;
					// did user change the name of the decoder? if then change name in all windows
					if (oldName != definedDecoder.Name)
					{
						mw.decoderWndMgmt.RenameWndDecoder(oldName, definedDecoder.Name);
					}
				}
			}
		}

		public void exportAsCsvButton_Click(object sender, RoutedEventArgs e)
		{
			VistaSaveFileDialog SaveFileDialog = new VistaSaveFileDialog();
			SaveFileDialog.Filter = "Comma Separated Value Files (*.csv)|*.csv|All Files (*.*)|*.*";
			SaveFileDialog.FileName = csvFileName;
			SaveFileDialog.DefaultExt = ".csv";
			if (SaveFileDialog.ShowDialog(null) == true)
			{
				csvFileName = SaveFileDialog.FileName;
				// export
				var spiExportAsCsvFile = new SpiExportAsCsvFile();
				// Uses the file paths set by the last Invalidate.
				spiExportAsCsvFile.Go(transferFile, dataFile, csvFileName, definedDecoder.SerialLines, definedDecoder.SlaveSelectEnable, definedDecoder.SlaveSelectLines);
			}
		}

		private void refreshButton_Click(object sender, RoutedEventArgs e)
		{
			// Deleting first makes MissingBinFiles report true, so Invalidate runs the decoder
			// again even when the decoder is unmodified.
			DeleteBinFiles(runDir);
			Invalidate();
			outOfDateGrid.Visibility = Visibility.Hidden;
		}
	}
}
