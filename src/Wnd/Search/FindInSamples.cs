/*
 * Searches a sample file of fixed 12-character lines for a value, starting next to the list view's
 * selected row and moving up or down, optionally wrapping past the file's end. Find stores the
 * search settings in fields and calls Search. Search opens the file, runs FindUp or FindDown,
 * closes it, and on a hit selects and scrolls the row on the UI dispatcher. Value and event
 * searches read blocks of up to 1024 lines into buffer and test one whitespace-separated token of
 * each line. Sample-number searches compare the 1-based line number text and read nothing from the
 * file.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LogStormStudio.Ctrl.OutputFiles;

namespace LogStormStudio.Wnd.Search {
    public class FindInSamples {
        private string fileName = "";
        private string value = "";
        private bool wholeWord = true;
        private bool searchUp = true;
        private bool wrapAround = true;

        public const uint FIELD_NR = 0;
        private const uint FIELD_SAMPLE = 1;
        private const uint FIELD_EVENTS = 2;

        /// <summary>
        /// Every record is exactly 12 characters, so line n starts at byte offset n*12 and the line
        /// count is the file length divided by 12; BUFFER_SIZE holds 1024 lines, 12288 characters.
        /// </summary>
        public const uint LINE_LENGTH = 12;
        private const uint LINES_IN_BUFFER = 1024;
        private const int  BUFFER_SIZE = (int)(LINE_LENGTH*LINES_IN_BUFFER);
        private const int MATCH_NOT_FOUND = -1;
        public char[] buffer = new char[BUFFER_SIZE];

        /// <summary>
        /// Selects what is compared: FIELD_NR compares line numbers, FIELD_SAMPLE the first token
        /// of a line, FIELD_EVENTS the second.
        /// </summary>
        private uint field;

        /// <summary>
        /// Zero-based file line of the selected row; searching begins one line below or above it.
        /// </summary>
        private uint fromLineNr;

        private StreamReader sr;
        private uint linesInFile;

        private ListView listView;

        public FindInSamples() { }

        /// <summary>
        /// Must be called before Find, which uses both the list view and the file name.
        /// </summary>
        public void SetFile(string fileName, ref ListView listView) {
            this.fileName = fileName;
            this.listView = listView;
        }

        // property: "Sample nr", "Events", "Value", "All" 
        public int Find(string value, string property, bool searchUp, bool wholeWord, bool wrapAround) {
            int fromSampleNr = 0;

            // Returns -1 when the list is empty, its first item is not a Sample, nothing is
            // selected, or the selection lies before the first item's sample number.
            if (listView.Items.Count == 0) {
                return -1;
            }

            Sample firstSample = listView.Items[0] as Sample;
            if (firstSample == null) {
                return -1;
            }

            Sample selectedSample = listView.SelectedItem as Sample;
            if (selectedSample == null) {
                return -1;
            }

            fromSampleNr = (int)(selectedSample.SampleNr - firstSample.SampleNr);
            
            if (fromSampleNr < 0) {
                return -1;
            }

            this.value = value;
            // "Sample nr", "All" and any unknown text map to FIELD_NR.
            field = (uint)PropertyToField(ref property);
            fromLineNr = (uint)fromSampleNr;
            this.searchUp = searchUp;
            this.wholeWord = wholeWord;
            this.wrapAround = wrapAround;

            return Search();

        }

        protected virtual int PropertyToField(ref string property) {
            switch (property) {
                case("Value"):
                    return (int)FIELD_SAMPLE;

                case("Events"):
                    return (int)FIELD_EVENTS;
 
                default:
                    return (int)FIELD_NR;
            }
        }

        private int Search() {
            int ret = -1;

            ret = OpenFile();
            // The search runs only if the file opened; CloseFile runs either way, and a hit is
            // shown after the file is closed.
            if (ret == 0) {
                ret = Find();
            }
            CloseFile();

            if (ret != -1) {
                UpdateScrollViewer(ret);
            }

            return ret;
        }

        private int OpenFile() {
            try {
                sr  = new StreamReader(fileName);
                // Integer division drops any trailing partial line shorter than 12 bytes.
                linesInFile = (uint)(sr.BaseStream.Length / LINE_LENGTH);
                return 0;
            }
            catch (System.Exception){
                return -1;
            }
        }

        private int Find() {
            if (searchUp) {
                return FindUp();
            }
            else {
                return FindDown();
            }

        }

        private int FindDown() {
            uint curLine = 0;
            uint lastLine = 0;
            uint blockLength = 0;
            uint linesRead = 0;
            bool eof = false;
            int matchIdx = MATCH_NOT_FOUND;

            // When the selection is the last line, curLine exceeds lastLine, this first pass is
            // skipped, and only the wrap pass can match.
            curLine = fromLineNr + 1;
            lastLine = linesInFile -1;
            if (curLine <= lastLine) {

                sr.BaseStream.Position = curLine * LINE_LENGTH;

                do {

                    // Line-number search compares each candidate's 1-based number text, so line
                    // index 41 is tested as "42"; one pass covers the whole range and sets eof.
                    if (this.field == FIELD_NR) {
                        string nrStr = "";

                        for (uint i = curLine; i <= lastLine; i++) {
                            nrStr = (i + 1).ToString();

                            if (ScanField(nrStr)) {
                                matchIdx = (int)i;
                                break;
                            }
                        }
                        eof = true;
                    }
                    else {
                        blockLength = CalcBlockLengthDown(curLine, lastLine, out linesRead, out eof);

                        sr.Read(buffer, 0, (int)blockLength);
                        if ((matchIdx = ScanStringDown(blockLength)) != MATCH_NOT_FOUND) {
                            // ScanStringDown returns a position within the block, which becomes a
                            // file line by adding the block's first line.
                            matchIdx += (int)curLine;
                        }

                        curLine = curLine + linesRead;
                    }

                }   while (!eof && matchIdx == MATCH_NOT_FOUND);
            }

            // Wrap Around File
            if (this.wrapAround && matchIdx == MATCH_NOT_FOUND && this.fromLineNr != 0) {
                sr.BaseStream.Position = 0;
                sr.DiscardBufferedData();
                curLine = 0;
                lastLine = this.fromLineNr;

                if (this.field == FIELD_NR) {
                    string nrStr = "";

                    for (uint i = curLine; i <= lastLine; i++) {
                        nrStr = (i + 1).ToString();

                        if (ScanField(nrStr)) {
                            matchIdx = (int)i;
                            break;
                        }
                    }
                    eof = true;
                }
                else {
                    do {

                        blockLength = CalcBlockLengthDown(curLine, lastLine, out linesRead, out eof);

                        sr.Read(buffer, 0, (int)blockLength);
                        if ((matchIdx = ScanStringDown(blockLength)) != MATCH_NOT_FOUND) {
                            matchIdx += (int)curLine;
                        }

                        curLine = curLine + linesRead;
                    } while (!eof && matchIdx == MATCH_NOT_FOUND);
                }
            }

            return matchIdx;
        }


        private uint CalcBlockLengthDown(uint curLine, uint lastLine, out uint lineIncr, out bool eof) {
            uint blockLength = 0;
                
            // Near the end the block shrinks to the remaining lines and sets eof: curLine 5 and
            // lastLine 100 give 96 lines, 1152 characters; otherwise a full 1024-line block is
            // read.
            if (curLine + LINES_IN_BUFFER > lastLine) {
                lineIncr = lastLine - curLine + 1;
                eof = true;
                blockLength = lineIncr * LINE_LENGTH;
            }
            else {
                lineIncr = LINES_IN_BUFFER;
                eof = false;
                blockLength = BUFFER_SIZE;
            }

            return blockLength;
        }

        private uint CalcBlockLengthUp(uint curLine, uint lastLine, out uint lineDecr, out bool eof) {
            uint blockLength = 0;
 
            if ((int)curLine - LINES_IN_BUFFER < 0) {
                lineDecr = curLine + 1;
                eof = true;
                blockLength = lineDecr * LINE_LENGTH;
            }
            else {
                lineDecr = LINES_IN_BUFFER;
                eof = false;
                blockLength = BUFFER_SIZE;
            }

            return blockLength;
        }

        private int FindUp() {
            int curLine = 0;
            uint lastLine = 0;
            uint blockLength = 0;
            uint linesRead = 0;
            bool eof = false;
            int matchIdx = MATCH_NOT_FOUND;

            // Starts one line above the selection; with the first line selected, this pass is
            // skipped.
            curLine = (int)fromLineNr - 1;
            lastLine = 0;

            if (curLine >= 0) {
                do {

                    if (this.field == FIELD_NR) {
                        string nrStr = "";

                        for (int i = curLine; i >= 0; i--) {
                            nrStr = (i + 1).ToString();

                            if (ScanField(nrStr)) {
                                matchIdx = i;
                                break;
                            }
                        }
                        eof = true;
                    }
                    else {
                        blockLength = CalcBlockLengthUp((uint)curLine, lastLine, out linesRead, out eof);
                        sr.BaseStream.Position = (curLine - linesRead + 1) * LINE_LENGTH;

                        sr.Read(buffer, 0, (int)blockLength);
                        if ((matchIdx = ScanStringUp(blockLength)) != MATCH_NOT_FOUND) {
                            matchIdx += (curLine - (int)linesRead + 1);
                        }
                        curLine = curLine - (int)linesRead;
                    }

                }   while (!eof && matchIdx == MATCH_NOT_FOUND);
            }

            // The reader is reopened so the wrap pass starts from a fresh reader with nothing
            // buffered.
            sr.Close();
            sr = new StreamReader(fileName);

            // Wrap Around File
            if (this.wrapAround && matchIdx == MATCH_NOT_FOUND && this.fromLineNr != (linesInFile - 1)) {
                // Wrapping scans from the file's last line downward and is skipped when the
                // selection already is the last line.
                curLine = (int)linesInFile - 1;
                lastLine = this.fromLineNr;

                if (this.field == FIELD_NR) {
                    string nrStr = "";

                    for (long i = curLine; i >= lastLine; i--) {
                        nrStr = (i + 1).ToString();

                        if (ScanField(nrStr)) {
                            matchIdx = (int)i;
                            break;
                        }
                    }
                    eof = true;
                }
                else {
                    do {
                        blockLength = CalcBlockLengthUp((uint)curLine, lastLine, out linesRead, out eof);
                        sr.BaseStream.Position = (curLine - linesRead + 1) * LINE_LENGTH;

                        sr.Read(buffer, 0, (int)blockLength);
                        if ((matchIdx = ScanStringUp(blockLength)) != MATCH_NOT_FOUND) {
                            matchIdx += (curLine - (int)linesRead + 1);
                        }
                        curLine = curLine - (int)linesRead;
                    } while (!eof && matchIdx == MATCH_NOT_FOUND);
                }
            }

            return matchIdx;
        }

        private int ScanStringDown(uint length) {
            int idx = MATCH_NOT_FOUND;
            uint lines = length / LINE_LENGTH;
       
            for (int i = 0; i < lines; i++ ) {
                if (ScanField(ExtractField(i))) {
                    idx = i;
                    break;
                }
            }
            
            return idx;
        }

        /// <summary>
        /// Lines in the block are checked from last to first, so in an upward search the match
        /// nearest the starting point wins.
        /// </summary>
        private int ScanStringUp(uint length) {
            int idx = MATCH_NOT_FOUND;
            uint lines = length / LINE_LENGTH;

            for (int i = (int)lines - 1; i >= 0 ; i--) {
                if (ScanField(ExtractField(i))) {
                    idx = i;
                    break;
                }
            }

            return idx;
        }

        /// <summary>
        /// Takes one buffered line's 12 characters and splits on whitespace; "A5 1" yields "A5" as
        /// the sample field and "1" as the events field. Lines with fewer than two tokens, or field
        /// FIELD_NR, return an empty string.
        /// </summary>
        protected virtual string ExtractField(int lineNr) {
            string str = new string(buffer, lineNr * (int)LINE_LENGTH, (int)LINE_LENGTH);

            string[] split = str.Split();

            if (split.Count() > 1) {
                switch (this.field) {
                case (FIELD_SAMPLE): 
                    return split[0];
                case (FIELD_EVENTS):
                    return split[1];
                default:
                    return "";
                }            
            }
            else {
                return "";
            }
           
        }

        /// <summary>
        /// Whole-word mode needs exact equality; otherwise a substring counts, so the value "12"
        /// also matches "512" and "123".
        /// </summary>
        private bool ScanField(string str) {
            if (this.wholeWord) {
                return (this.value == str);
            }
            else {
                return str.Contains(this.value);
            }

        }

        private void CloseFile() {
            if (sr != null) {
                sr.Close();
            }
        }

        private void UpdateScrollViewer(int index) {

            // Selection and scrolling are queued asynchronously on the application dispatcher
            // rather than run inline.
            Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                    delegate() {
                        listView.SelectedIndex = index;

                        ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(listView);

                        // Keep two lines above the selection unless index is near end of sampleList
                        if (index < listView.Items.Count - 5) {                        
                            // For example, index 100 in a list of 1000 items scrolls to offset 98,
                            // leaving two rows visible above; within the last five items the index
                            // is used as is.
                            index -= 2;
                        }

                        scrollViewer.ScrollToVerticalOffset(index);

                        listView.Focus();
                    }
                )
            );

        }

        /// <summary>
        /// The same depth-first visual-tree search reaches the list view's ScrollViewer and returns
        /// null if there is none.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject {
            // Search immediate children 
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++) {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is childItem) {
                    return (childItem)child;
                }
                else {
                    // Recursively drill down the tree 
                    childItem childOfChild = FindVisualChild<childItem>(child);

                    if (childOfChild != null) {
                        return childOfChild;
                    }

                }
            }

            return null;
        }

    }
}
