/*
 * Decodes SPI traffic from captured sample files. Run moves DatFileRead to the first sample and
 * opens transfer and data output files named after the defined decoder. It then passes the clock
 * bit, the data bits and the slave-select bits of every sample to a SpiDecodeSample, together with
 * a timestamp that stays continuous across data files. The constructor reads the probe count and
 * split settings from the main window on the UI thread and picks the decoding variant from the
 * decoder definition. Cancel sets a flag that the loop checks after each sample.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using LogStormStudio.Ctrl.OutputFiles;


namespace LogStormStudio.Decoders.SPI
{
	internal class SpiDecoder
	{
		private const string FILE_TAIL_TRANSFER = "spit";
		private const string FILE_TAIL_DATA		= "spid";
		
		private LogStormStudio.Decoders.Wnd.SPI.DefinedDecoderSPI definedDecoder;
		private DatFileRead				datFileRead;
		private SpiFileTransfer			spiFileTransfer;
		private SpiFileData				spiFileData;
		private SpiDecodeSample			spiDecodeSample;

		private string					projectName = "";

		private ProgressBar				progressBar = null;
		private uint					progress	   = 0;
		private uint					lastProgress   = 0;

		private uint					nrOfProbes	 = 0;
		private uint					splitSize	   = 0;
		private uint					splitSizeUnit  = 0;
		private string					resultDir	   = "";

		/// <summary>
		/// Stays set once Cancel is called; Reset does not clear it.
		/// </summary>
		private bool					cancel		   = false;


		public SpiDecoder(ref LogStormStudio.Decoders.Wnd.SPI.DefinedDecoderSPI definedDecoder, string projectName, uint samplingPeriod)
		{
			// Invoke is synchronous, so these fields are filled before the constructor continues.
			Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
				new Action
				(
					delegate
					{
						MainWnd mainWindow = (Application.Current.MainWindow as MainWnd);
						nrOfProbes = mainWindow.configStore.nrOfProbes;

						// general
						splitSize		= mainWindow.configStore.logging.SplitSize;
						splitSizeUnit	= mainWindow.configStore.logging.SplitSizeUnit;
					}
				)
			);

			this.definedDecoder = definedDecoder;
			this.projectName = projectName;
			datFileRead  = new DatFileRead();
			spiFileTransfer  = new SpiFileTransfer();
			spiFileData  = new SpiFileData();

			// When more than one mode is enabled, slave select wins over idle time and idle time
			// over frame size; samplingPeriod is only used by the idle-time variant.
			if (definedDecoder.SlaveSelectEnable)
			{
				spiDecodeSample = new SpiDecodeSampleUseSlaveSelect(ref definedDecoder, ref spiFileTransfer, ref spiFileData);
			}
			else if (definedDecoder.IdleTimeEnable)
			{
				spiDecodeSample = new SpiDecodeSampleUseIdleTime(ref definedDecoder, ref spiFileTransfer, ref spiFileData, samplingPeriod);
			}
			else if (definedDecoder.FrameSizeEnable)
			{
				spiDecodeSample = new SpiDecodeSampleUseFrameSize(ref definedDecoder, ref spiFileTransfer, ref spiFileData);
			}
		}

		public void SetResultDir(string resultDir)
		{
			this.resultDir = resultDir;
		}

		public void SetProgressBar(ref ProgressBar progressBar)
		{
			this.progressBar = progressBar;
		}

		public void Cancel()
		{
			cancel = true;
		}

		public void Reset()
		{
			datFileRead.Close();
			spiFileTransfer.Close();
			spiFileData.Close();
			spiDecodeSample.Reset();
		}

		public int Run(UInt64 firstSample, UInt64 lastSample)
		{
			int rc = 0;

			datFileRead.SetDatFileDir(resultDir);
			datFileRead.SetProjectName(projectName);
			datFileRead.SetDataWidth(nrOfProbes);
			// Same scaling as the split settings: splitSize times 1e3, 1e6 or 1e9 for unit 2, 1 or
			// 0. For example, unit 2 with splitSize 500 gives 500,000.
			datFileRead.SetSamplesPerDataFile((ulong)splitSize * (splitSizeUnit == 2 ? (uint)(1e3) : 1) * (splitSizeUnit == 1 ? (uint)(1e6) : 1) * (splitSizeUnit == 0 ? (uint)(1e9) : 1));
			uint actualFirstSample = datFileRead.GoToSample(firstSample);
			// A result of 0 ends Run with -1 before any output file is opened.
			if (actualFirstSample == 0)
			{
				return -1;
			}

			spiFileTransfer.SetDatFileDir(resultDir);
			spiFileTransfer.SetProjectName(projectName);
			spiFileTransfer.Open(actualFirstSample, definedDecoder.Name, FILE_TAIL_TRANSFER);

			spiFileData.SetDatFileDir(resultDir);
			spiFileData.SetProjectName(projectName);
			spiFileData.Open(actualFirstSample, definedDecoder.Name, FILE_TAIL_DATA, 1u);

			spiDecodeSample.Reset();

			UInt64	nrOfSamples		= lastSample - firstSample + 1;
			// Rounded up to whole bytes: 17 probes need 3.
			byte[]	datArray		= new byte[(nrOfProbes + 7) / 8];
			bool	newQty			= false;
			UInt32	qty				= 0;
			UInt32	prevQty			= 0;
			UInt32	elapsedQty		= 0;
			bool	clk 			= false;
			// Sized once from the definition and reused for every sample; bit i follows the i-th
			// entry of SerialLines or SlaveSelectLines.
			System.Collections.BitArray dataBits		= new System.Collections.BitArray(definedDecoder.SerialLines.Count);
			System.Collections.BitArray slaveSelectBits	= new System.Collections.BitArray(definedDecoder.SlaveSelectLines.Count);

			for (UInt64 sampleIndex = 0; sampleIndex < nrOfSamples; sampleIndex++)
			{
				prevQty = qty;
				if (datFileRead.GetSample(ref datArray, out newQty, out qty) != 0)
				{
					rc = -1;
					break;
				}
				// Continues the timestamp across data files: a prevQty of 499 before a file change
				// adds 500 to elapsedQty.
				if (newQty == true)
				{
					// qty has belongs to a new data file(i.e. 0...prevQty, 0..qty)
					elapsedQty += prevQty + 1;
				}

				ExtractDataAndSlaveSelect(ref datArray, out clk, ref dataBits, ref slaveSelectBits);
				spiDecodeSample.AddSample(clk, ref dataBits, ref slaveSelectBits, elapsedQty + qty);

				UpdateProgressBar(sampleIndex, nrOfSamples);

				// cancel ?
				if (cancel == true)
				{
					rc = -1;
					break;
				}
			}

			// close dat file
			datFileRead.Close();

			// Reached on every exit from the loop, including read error and cancel, before the
			// output files close.
			spiDecodeSample.Done();

			// close spi file transfer
			spiFileTransfer.Close();

			// close spi file data
			spiFileData.Close();

			return rc;
		}

		public bool IsCancelled()
		{
			return cancel;
		}

		private void ExtractDataAndSlaveSelect(ref byte[] datArray, out bool clk, ref System.Collections.BitArray dataBits, ref System.Collections.BitArray slaveSelectBits)
		{
			int    index = 0;
			UInt32 byteNr, bitNr;

			// extract clock
			byteNr	= definedDecoder.ProbeNrClock / 8;
			bitNr	= definedDecoder.ProbeNrClock % 8;
			clk = ((datArray[byteNr] & (1 << (int)bitNr)) == 0) ? false : true;

			// extract data
			foreach(UInt32 probeNr in definedDecoder.SerialLines)
			{
				byteNr			= probeNr / 8;
				bitNr			= probeNr % 8;
				// Shift binds tighter than &, so this tests a single bit just as the clock line
				// does.
				dataBits[index]	= ((datArray[byteNr] & 1 << (int)bitNr) == 0) ? false : true;
				index++;
			}

			// extract slave select
			if (definedDecoder.SlaveSelectEnable)
			{
				index = 0;
				foreach(UInt32 probeNr in definedDecoder.SlaveSelectLines)
				{
					byteNr			= probeNr / 8;
					bitNr			= probeNr % 8;
					slaveSelectBits[index]	= ((datArray[byteNr] & 1 << (int)bitNr) == 0) ? false : true;
					index++;
				}
			}
		}

		private void UpdateProgressBar(UInt64 sample, UInt64 lastSample)
		{
			if (progressBar == null)
			{
				return;
			}

			// Whole percent done: sample 150 of 400 gives 37.
			progress = Convert.ToUInt32((sample * 100) / lastSample);

			// Dispatches to the UI only when the percent value changes.
			if (progress != lastProgress)
			{
				Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
					new Action
					(
						delegate
						{
							progressBar.Value = progress;
						}
					)
				);

				lastProgress = progress;
			}
		}
	}
}
