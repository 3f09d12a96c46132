/*
 * Forwards sample-file configuration and queries to one FileCacheSample, while keeping local
 * copies of the maximum sample file size and the file index. The constructor pushes the defaults
 * (10000000 and 1) into the sample cache, so the cache is configured before SetFiles is first
 * called. SetFiles clears the cache before it hands over the new file name. GetNrLines answers
 * only FILE_SAMPLE; any other type, FILE_RUN included, yields -1.
 */
namespace LogStormStudio.Ctrl.OutputFiles
{
    public class FileCache
    {
        public const int FILE_SAMPLE = 0;
        public const int FILE_RUN = 1;

        FileCacheSample fileCacheSample;
        string fileNameSample = "";

        uint maxSampleFileSize = 10000000;
        uint fileIndex = 1;

        public FileCache()
        {
            fileCacheSample = new FileCacheSample();

            SetMaxSampleFileSize(maxSampleFileSize);
            SetFileIndex(fileIndex);
        }

        private void SetMaxSampleFileSize(uint maxSampleFileSize)
        {
            this.maxSampleFileSize = maxSampleFileSize;
            fileCacheSample.SetMaxSampleFileSize(maxSampleFileSize);
        }

        private uint MaxSampleFileSize()
        {
            return maxSampleFileSize;
        }

        public void SetFileIndex(uint fileIndex)
        {
            this.fileIndex = fileIndex;
            fileCacheSample.SetFileIndex(fileIndex);
        }

        private uint FileIndex()
        {
            return fileIndex;
        }

        public void SetFiles(ref string fileNameSample)
        {
            // Clearing first drops anything cached for the previous file before the new name is
            // stored.
            Clear();

            this.fileNameSample = fileNameSample;
            fileCacheSample.SetFile(ref fileNameSample);
        }

        public void Clear()
        {
            fileCacheSample.Clear();
        }

        public int Update()
        {
            return 0;
        }

        public long GetNrLines(int fileType)
        {
            switch (fileType)
            {
                case FILE_SAMPLE:
                    return fileCacheSample.GetNrLines();
            }

            return -1;
        }

        public int GetLine(long lineNr, out SampleInfo sampleInfo)
        {
            return fileCacheSample.GetLine(lineNr, out sampleInfo);
        }
   }
}
