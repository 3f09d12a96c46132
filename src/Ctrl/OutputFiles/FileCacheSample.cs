/*
 * Serves fixed-width sample lines from a text file through a cache. GetLine looks the line number
 * up first; on a miss LoadCache reads a window of lines around it, parses the uncached ones with
 * MakeSampleInfo, adds them, and GetLine looks up again. SetFile must come before any read, since
 * line positions and counts are computed from that file's length.
 */
using System.IO;


namespace LogStormStudio.Ctrl.OutputFiles
{
	public class SampleInfo
	{
		public ulong	sampleNr;
		public uint		sample;
		public string	flags;
	}

	public class FileCacheSample : FileCacheBase<long, SampleInfo>
	{
		private string	fileNameSample	  = "";

		public	const int FILE_READ_SIZE  = 64;	// nr of lines to read in one bulk read
		/// <summary>
		/// Bytes per line including its terminator; the line count and the seek offset both rely on
		/// it.
		/// </summary>
		private const int FILE_LINE_LENGTH = 12;


		public void SetFile(ref string fileNameSample)
		{
			this.fileNameSample = fileNameSample;
		}

		/// <summary>
		/// Returns 0 when found or loaded, or the error code from LoadCache; a cache hit never
		/// opens the file.
		/// </summary>
		public int GetLine(long lineNr, out SampleInfo sampleInfo)
		{
			int rc = 0;

			if (FindValue(lineNr, out sampleInfo))
			{
				return rc;
			}

			if ((rc = LoadCache(lineNr)) != 0)
			{
				return rc;
			}

			FindValue(lineNr, out sampleInfo);

			return rc;
		}

		public long GetNrLines()
		{
			FileInfo fileInfo = new FileInfo(fileNameSample);
			if (!fileInfo.Exists)
			{
				return 0;
			}
			// Integer division, so a trailing partial line is not counted.
			long nrLines = fileInfo.Length / FILE_LINE_LENGTH;
			return nrLines;
		}

		private long OffsetFromLineNr(long lineNr)
		{
			long fileOffset = lineNr * FILE_LINE_LENGTH;
			return fileOffset;
		}

		private int LoadCache(long lineNr)
		{
			int rc = 0;

			long cacheStart = 0;
			long cacheEnd	= GetNrLines() - 1;

			// Loads half the bulk size on each side, clamped to the file: for lineNr 10 in a
			// 100-line file, startLoad -22 becomes 0 and endLoad stays 42, so 43 lines are read.
			long startLoad = lineNr - (FILE_READ_SIZE / 2);
			long endLoad   = lineNr + (FILE_READ_SIZE / 2);
			if (startLoad < cacheStart) { startLoad = cacheStart; };
			if (endLoad	  > cacheEnd)   { endLoad   = cacheEnd; };
			int nrLinesToRead = (int)(endLoad - startLoad + 1);

			long fileOffset = OffsetFromLineNr(startLoad);


			// load
			try
			{
				// using opens the file for reading and closes at the end ot the scope
				using ( FileStream fileStreamSample = new FileStream(fileNameSample, FileMode.Open, FileAccess.Read, FileShare.ReadWrite) ) 
				{
					using (StreamReader streamReaderSample = new StreamReader(fileStreamSample))
					{
						fileStreamSample.Position = fileOffset;
						string tempLine = "";
						SampleInfo sampleInfo = null;

						for (long lineIndex = startLoad; lineIndex < startLoad + nrLinesToRead; lineIndex++)
						{
							tempLine = streamReaderSample.ReadLine();

							// only add to cache if it not already there
							if (!FindValue(lineIndex, out sampleInfo))
							{
								MakeSampleInfo(lineIndex, ref tempLine, out sampleInfo);
								Add(lineIndex, sampleInfo);
							}
						}

						// close the reader
						streamReaderSample.Close();
					}

					// close the stream
					fileStreamSample.Close();
				}
			}
			catch (IOException)
			{
				return ReturnCodes.FILE_SAMPLE_ACCESS_ERROR;
			}

			return rc;
		}

		private void MakeSampleInfo(long lineNr, ref string lineStr, out SampleInfo sampleInfo)
		{
			int posSep	= lineStr.IndexOf(' ');
			int lineLen	= lineStr.Length - 1;

			sampleInfo = new SampleInfo();

			// Gives a 1-based sample number that continues across split files: with
			// maxSampleFileSize 1000, fileIndex 2 and lineNr 0 it is 1001.
			sampleInfo.sampleNr = maxSampleFileSize * (fileIndex - 1) + (ulong)lineNr + 1;

			string sampleStr = lineStr.Substring(0, posSep);
			try
			{
				// Text that is not valid hex leaves sample at 0.
				sampleInfo.sample = System.Convert.ToUInt32(sampleStr, 16);
			}
			catch (System.Exception) { }

			// Takes everything after the first space: for "1F ab", posSep 2 and lineLen 4 give
			// Substring(3, 2), which is "ab".
			sampleInfo.flags = lineStr.Substring(posSep + 1, lineLen - posSep);
		}
   }
}
