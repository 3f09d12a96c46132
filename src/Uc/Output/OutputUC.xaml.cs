using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LogStormStudio.Uc.Output
{
    /// <summary>
    /// output log files
    /// </summary>
    public partial class OutputUC : UserControl
    {
        /// <summary>
        /// enum for output file type
        /// </summary>
        public enum OUTPUT_TYPE
        {
            /// <summary>
            /// no type defined
            /// </summary>
            OUTPUT_UNTYPED,
            
            /// <summary>
            /// information
            /// </summary>
            OUTPUT_NOTE,
            
            /// <summary>
            /// warning
            /// </summary>
            OUTPUT_WARNING,
            
            /// <summary>
            /// error
            /// </summary>
            OUTPUT_ERROR,
        };

        /// <summary>
        /// constructor
        /// </summary>
        public OutputUC()
        {
            InitializeComponent();                        
        }
        

        //-----------------------------------------------------------------------------------------
        #region public

        /// <summary>
        /// write to output file
        /// </summary>
        public void Write(string Text)
        {
            Write(Text, OUTPUT_TYPE.OUTPUT_UNTYPED);
            
        }

        /// <summary>
        /// write to output file giving a color
        /// </summary>
        public void Write(string Text, OUTPUT_TYPE LogType)
        {
            logTextBox.AppendText(Text);

            // Scrolls only while the caret sits on the last line, so new text does not pull the
            // view away from a line the user is reading.
            if (AutoScroll)
                logTextBox.ScrollToEnd();
        }

        #endregion
        //-----------------------------------------------------------------------------------------
        #region private

        /// <summary>
        /// auto scroll
        /// </summary>
        private bool AutoScroll = true;
        

        //-----------------------------------------------------------------------------------------
        #endregion
        //-----------------------------------------------------------------------------------------
        #region keys and mouse events

        /// <summary>
        /// mouse event
        /// </summary>
        private void logTextBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // On mouse-up the caret has already moved, so the check sees its new line.
            CheckAutoScroll(sender);
        }

        /// <summary>
        /// keyboard event
        /// </summary>
        private void logTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {           
            // KeyDown sees the caret before it moves and KeyUp after, so the flag reflects the
            // final position.
            ProcessKeyPressed(sender, e);
        }

        /// <summary>
        /// keyboard event
        /// </summary>
        private void logTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {           
            ProcessKeyPressed(sender, e);
        }

        /// <summary>
        /// check an input key event
        /// </summary>
        private void CheckAutoScroll(object sender)
        {
            TextBox textBox = (TextBox)sender;
            int lineIndex = textBox.GetLineIndexFromCharacterIndex(textBox.CaretIndex);
            // Line indices are zero-based. Example: caret on index 4 of 5 lines gives true.
            AutoScroll = (lineIndex + 1 == textBox.LineCount);
        }

        /// <summary>
        /// process an input key event
        /// </summary>
        private void ProcessKeyPressed(object sender, KeyEventArgs e)
        {
            //any action that moves the caret
            if ((e.Key == Key.Up) ||
                    (e.Key == Key.Down) ||                    
                    (e.Key == Key.PageUp) ||
                    (e.Key == Key.PageDown) ||
                    ((Keyboard.Modifiers == ModifierKeys.Control) && ((e.Key == Key.Home) || (e.Key == Key.End))))
            {
                CheckAutoScroll(sender);
                return;
            }

            // discard the key
            e.Handled = true;
        }
                
        /// <summary>
        /// clear
        /// </summary>
        private void clearMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Clearing leaves AutoScroll as it was.
            logTextBox.Text = "";
        }

        
        #endregion
        //-----------------------------------------------------------------------------------------
    }
}
