using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LogStormStudio.Wnd.Main
{
    /// <summary>
    /// Shows the elapsed time of a job as hh:mm:ss, updated once a second by a DispatcherTimer.
    /// </summary>
    public class ProgressCtrl : UserControl
    {
        /// <summary>
        /// ticks once a second on the GUI thread
        /// </summary>
        DispatcherTimer timer;

        /// <summary>
        /// start of the job
        /// </summary>
        DateTime startTime;

        /// <summary>
        /// shows the elapsed time
        /// </summary>
        TextBlock timeTextBlock;

        public ProgressCtrl()
        {
            timeTextBlock = new TextBlock();
            timeTextBlock.Text = "00:00:00";
            timeTextBlock.VerticalAlignment = VerticalAlignment.Center;
            this.Content = timeTextBlock;

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += new EventHandler(timer_Tick);
        }

        /// <summary>
        /// Resets the time to zero and starts counting.
        /// </summary>
        public void StartTimer()
        {
            startTime = DateTime.Now;
            ShowTime();
            timer.Start();
        }

        /// <summary>
        /// Stops counting; the last time shown stays.
        /// </summary>
        public void StopTimer()
        {
            timer.Stop();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            ShowTime();
        }

        /// <summary>
        /// Hours are not wrapped at 24, so a job of 26 hours shows "26:00:00".
        /// </summary>
        private void ShowTime()
        {
            TimeSpan elapsed = DateTime.Now - startTime;
            timeTextBlock.Text = String.Format("{0:00}:{1:00}:{2:00}", (int)elapsed.TotalHours, elapsed.Minutes, elapsed.Seconds);
        }
    }
}
