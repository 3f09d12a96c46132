using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using LogStormStudio.Wnd.Main;
using LogStormStudio.Wnd.Search;


namespace LogStormStudio.Wnd.Search
{
    /// <summary>
    /// go to window
    /// </summary>
    public partial class GoTo : Window
    {
        /// <summary>
        /// main windows pointer
        /// </summary>
        MainWnd mw;

        /// <summary>
        /// if forceClose is true then the window will be closed otherwise it will be hidden
        /// </summary>
        bool forceClose = false;

        /// <summary>
        /// was shift pushed
        /// </summary>
        bool shiftDown = false;

        /// <summary>
        /// goes to the current selected item
        /// </summary>
        object obj;
                

        /// <summary>
        /// constructor
        /// </summary>
        public GoTo()
        {
            InitializeComponent();            
            mw = (MainWnd)Application.Current.MainWindow;
            goToTextBox.Focus();
        }

        //------------------------------------------------------------------------------------
        #region public

        /// <summary>
        /// make the go to window visible
        /// </summary>
        public void MakeVisible()
        {
            //set the window position
            SetPosition();
            //set window visibile
            this.Visibility = Visibility.Visible;
            goToTextBox.SelectAll();            
            goToTextBox.Focus();
        }
        

        /// <summary>
        /// close the go to window
        /// </summary>
        public void ForceClose()
        {
            //force the close
            forceClose = true;
            // The flag must be set before closing; otherwise Window_Closing cancels the close and
            // the window is only hidden.
            CloseWindow();
        }

        #endregion
        //------------------------------------------------------------------------------------
        #region private 

        /// <summary>
        /// set the window position according to the main window
        /// </summary>
        private void SetPosition()
        {
            Application app = Application.Current;
            Window mainWindow = app.MainWindow;

            // A maximized window's Left and Top give its restore position, not where it is on
            // screen, so the offset is left out and the dialog is centred from the screen origin.
            // Example: a 1920x1080 main window and a 300x120 dialog give Left 810, Top 480.
            if (mainWindow.WindowState == WindowState.Maximized)
            {
                this.Left = (mainWindow.ActualWidth - this.ActualWidth) / 2;
                this.Top = (mainWindow.ActualHeight - this.ActualHeight) / 2;
                return;
            }

            // Centre over the main window. Example: main window at (100,50), 800x600, dialog
            // 300x120 gives Left 350, Top 290.
            this.Left = mainWindow.Left + (mainWindow.ActualWidth - this.ActualWidth) / 2;
            this.Top = mainWindow.Top + (mainWindow.ActualHeight - this.ActualHeight) / 2;
        }

        /// <summary>
        /// set the current to where the go to window will work
        /// </summary>
        public void SetCurrentView(object obj, string title, string label)
        {
            this.obj = obj;
            Title = title;
            this.label.Content = label;
        }

        //------------------------------------------------------------------------------------
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // With SizeToContent the actual size is known only after the first render, so the
            // window is centred again here.
            SetPosition();
        }

        /// <summary>
        /// if esc was pressed close the go to window
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {                
                CloseWindow();                
            }
        }

        /// <summary>
        /// just make hide
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled and the window hidden, so the same instance is reused; only
            // ForceClose really closes it.
            if(!forceClose)
            {
                this.Visibility = Visibility.Hidden;
                e.Cancel = true;
            }                        
        }

        /// <summary>
        /// filter input
        /// </summary>
        private void goToTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.LeftShift ||  e.Key == Key.RightShift)
            {
                shiftDown = true;
            }

            // Top-row digits pass only while shift is held; keypad digits always pass.
            if(shiftDown && (e.Key >= Key.D0 && e.Key <= Key.D9))
            {
                return;
            }

            if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                return;
            }

            if(e.Key == Key.Escape)
            {
                // Escape is left unhandled so it bubbles to Window_KeyDown, which closes the
                // window.
                return;
            }

            // Every other key is swallowed. Return still reaches goToTextBox_KeyUp, because
            // marking KeyDown handled does not suppress the key-up event.
            e.Handled = true;
        }

        /// <summary>
        /// if return was pressed Go!
        /// </summary>
        private void goToTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.LeftShift ||  e.Key == Key.RightShift)
            {
                shiftDown = false;
            }

            if (e.Key == Key.Return)
            {
                // Return does nothing on empty text; the OK button skips this check, but Search
                // returns anyway when the text cannot be converted.
                if (goToTextBox.Text == String.Empty)
                    return;

                this.Search();
            }
        }

        /// <summary>
        /// go to the text box line
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Search();
        }

        /// <summary>
        /// close the window (actually make it invisible)
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        //------------------------------------------------------------------------------------
        #endregion
        //------------------------------------------------------------------------------------
        #region internal

        /// <summary>
        /// close the window
        /// </summary>
        private void CloseWindow()
        {
            //close through the dispatcher
            this.Dispatcher.Invoke(DispatcherPriority.Normal, 
                new Action(delegate
                {
                    this.Close();
                }));
        }

        /// <summary>
        /// go to the line indicated in the textbox, works with signals or log files
        /// </summary>
        private void Search()
        {
            uint line = 0;
            try
            {
                // Non-numeric, negative or over-4294967295 text throws here, and the window then
                // stays open with nothing done.
                line = Convert.ToUInt32(goToTextBox.Text);
            }
            catch(Exception)
            {
                return;
            }

            // The window is hidden before the null check, so it hides even when no view has been
            // set.
            this.Visibility = Visibility.Hidden;
            
            if(obj == null)
                return;
            
            int error = mw.mainCtrl.GoTo(obj, line);
            
            // A negative result from GoTo means the line was out of range; this is only reported
            // in the output pane.
            if(error < 0)
            {
                Uc.Output.OutputUC output = MainWnd.Output;
                output.Write("Line " + line + " out of range.\n");
            }
        }

        //------------------------------------------------------------------------------------
        #endregion
        //------------------------------------------------------------------------------------
    }
}
