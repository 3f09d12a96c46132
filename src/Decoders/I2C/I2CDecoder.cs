/*
 * Decodes I2C traffic from captured sample files. Run moves DatFileRead to the first sample, opens
 * the transfer and data output files, and then passes the SCL and SDA bits of every sample to
 * I2CDecodeSample, together with a timestamp that stays continuous across data files. The
 * constructor takes the probe count and file split settings from the main window on the UI thread.
 * SetResultDir, and optionally SetProgressBar, belong before Run; Cancel sets a flag that the loop
 * checks after each sample.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using LogStormStudio.Ctrl.OutputFiles;


namespace LogStormStudio.Decoders.I2C
{
	internal class I2CDecoder
	{
		private const string FILE_TAIL_TRANSFER = "i2ct";
		private const string FILE_TAIL_DATA		= "i2cd";

		private DatFileRead				datFileRead;
		private I2CFileTransfer			i2cFileTransfer;
		private I2CFileData				i2cFileData;
		private I2CDecodeSample			i2cDecodeSample;

		private uint					sclBytePos;
		private uint					sclBitPos;
		private uint					sdaBytePos;
		private uint					sdaBitPos;

		private string					decoderName = "";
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

		public I2CDecoder(string decoderName, string projectName)
		{
			// Invoke runs the delegate on the UI thread and waits for it, so the fields are filled
			// before the constructor continues.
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

			this.decoderName = decoderName;
			this.projectName = projectName;
			datFileRead  = new DatFileRead();
			i2cFileTransfer  = new I2CFileTransfer();
			i2cFileData  = new I2CFileData();

			i2cDecodeSample = new I2CDecodeSample(ref i2cFileTransfer, ref i2cFileData);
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
			i2cFileTransfer.Close();
			i2cFileData.Close();
			i2cDecodeSample.Reset();
		}

		public int Run(uint sclIndex, uint sdaIndex, UInt64 firstSample, UInt64 lastSample)
		{
			int rc			= 0;

			// calculate byte and bit positions
			sclBytePos		= sclIndex / 8;
			sclBitPos		= sclIndex % 8;
			sdaBytePos		= sdaIndex / 8;
			sdaBitPos		= sdaIndex % 8;

			datFileRead.SetDatFileDir(resultDir);
			datFileRead.SetProjectName(projectName);
			datFileRead.SetDataWidth(nrOfProbes);
			// Samples per data file are splitSize times 1e3 for unit 2, 1e6 for unit 1 and 1e9 for
			// unit 0; any other unit leaves splitSize unscaled. For example, splitSize 5 with unit
			// 1 gives 5,000,000.
			datFileRead.SetSamplesPerDataFile((ulong)splitSize * (splitSizeUnit == 2 ? (uint)(1e3) : 1) * (splitSizeUnit == 1 ? (uint)(1e6) : 1) * (splitSizeUnit == 0 ? (uint)(1e9) : 1));
			uint actualFirstSample = datFileRead.GoToSample(firstSample);
			// A result of 0 ends Run with -1 before any output file is opened; any other value is
			// passed to both Open calls.
			if (actualFirstSample == 0)
			{
				return -1;
			}

			i2cFileTransfer.SetDatFileDir(resultDir);
			i2cFileTransfer.SetProjectName(projectName);
			i2cFileTransfer.Open(actualFirstSample, decoderName, FILE_TAIL_TRANSFER);

			i2cFileData.SetDatFileDir(resultDir);
			i2cFileData.SetProjectName(projectName);
			i2cFileData.Open(actualFirstSample, decoderName, FILE_TAIL_DATA, 1u);

			i2cDecodeSample.Reset();

			UInt64	nrOfSamples	= lastSample - firstSample + 1;
			// One bit per probe, rounded up to whole bytes: 12 probes need 2 bytes.
			byte[] datArray		= new byte[(nrOfProbes + 7) / 8];
			bool   newQty		= false;
			UInt32 qty			= 0;
			UInt32 prevQty		= 0;
			UInt32 elapsedQty	= 0;
			byte   scl			= 0;
			byte   sda			= 0;

			for (UInt64 sampleIndex = 0; sampleIndex < nrOfSamples; sampleIndex++)
			{
				prevQty = qty;
				if (datFileRead.GetSample(ref datArray, out newQty, out qty) != 0)
				{
					rc = -1;
					break;
				}
				// Keeps timestamps rising across data files: if the previous file ended at qty 999
				// and the new one starts at 0, elapsedQty grows by 1000 and this sample is stamped
				// 1000.
				if (newQty == true)
				{
					// qty has belongs to a new data file(i.e. 0...prevQty, 0..qty)
					elapsedQty += prevQty + 1;
				}

				ExtractSclSda(ref datArray, out scl, out sda);
				i2cDecodeSample.AddSample(scl, sda, elapsedQty + qty);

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

			// Reached on every exit from the loop, including read error and cancel, and always
			// before the output files are closed.
			i2cDecodeSample.Done();

			// close i2c file transfer
			i2cFileTransfer.Close();

			// close i2c file data
			i2cFileData.Close();

			return rc;
		}

		public bool IsCancelled()
		{
			return cancel;
		}

		private void ExtractSclSda(ref byte[] datArray, out byte scl, out byte sda)
		{
			scl = ((datArray[sclBytePos] & (1 << (int)sclBitPos)) == 0) ? (byte)(0) : (byte)(1);
			sda = ((datArray[sdaBytePos] & (1 << (int)sdaBitPos)) == 0) ? (byte)(0) : (byte)(1);
		}

		private void UpdateProgressBar(UInt64 sample, UInt64 lastSample)
		{
			if (progressBar == null)
			{
				return;
			}

			// Whole percent of samples done: sample 49 of 200 gives 24.
			progress = Convert.ToUInt32((sample * 100) / lastSample);

			// The UI is only dispatched to when the whole percent changes, which keeps
			// cross-thread calls to one per percent step.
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
