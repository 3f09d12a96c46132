/*
 * Checks for a newer program version by downloading a small text file on a background worker. The
 * worker fills fileStr. The completion handler then parses its "Version:" and "Download:" lines,
 * compares the packed version numbers and updates the status text and the link. When created
 * hidden the window acts as a silent check: it closes itself on failure or when up to date, and
 * appears only when a newer version exists.
 */
using System;
using System.IO;
using System.Net;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using LogStormStudio.Wnd.Main;

namespace LogStormStudio.Wnd.About
{
	public partial class CheckForUpdatesWnd : Window
	{
		BackgroundWorker bw = new BackgroundWorker();

		string fileStr;

		bool newVersion =false;
		string newVersionStr = "";

		public CheckForUpdatesWnd(bool visible)
		{
			InitializeComponent();
			// Hidden mode is the silent check described by the completion logic.
			this.Visibility = visible ? Visibility.Visible : Visibility.Hidden; 
			versionTextBlock.Text += new Version().Get();

			bw.DoWork +=new DoWorkEventHandler(bw_DoWork);
			bw.RunWorkerCompleted +=new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
			// The check starts in the constructor, before the window has loaded.
			bw.RunWorkerAsync();
		}

		private void SetPosition()
		{
			Window mw = Application.Current.MainWindow;;
			if(mw.WindowState == WindowState.Maximized)
			{
				// When the main window is maximized its Left and Top are not used, and the dialog
				// is centred from the origin.
				this.Left = (mw.ActualWidth - this.ActualWidth) / 2;
				this.Top = (mw.ActualHeight - this.ActualHeight) / 2;
			}
			else
			{
				this.Left = mw.Left + (mw.ActualWidth - this.ActualWidth) / 2;
				this.Top = mw.Top + (mw.ActualHeight - this.ActualHeight) / 2;
			}
		}

		private void bw_DoWork(object sender, DoWorkEventArgs e)
		{
			using WebClient webClient = new WebClient();
			// Setting no proxy skips proxy detection.
			webClient.Proxy = null;//Speed up the initialization

			try
			{
				using Stream data = webClient.OpenRead("http://www.lanrotec.example/files/download/logstormversion.txt");
				using StreamReader myStreamReader = new StreamReader(data);
			
				// Written on the worker thread and read in the completion handler, which runs only
				// after DoWork has finished.
				fileStr = myStreamReader.ReadToEnd();
		
				Console.WriteLine(fileStr);
		
				data.Close();
				myStreamReader.Close();
			}

			catch(Exception)
			{
				//No Internet connection available
				Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
				()=>
				{
					// Runs on the UI thread through the Dispatcher because DoWork does not.
					// fileStr stays null, so the completion handler does nothing more.
					statusTextBlock.Text = "Failed to connect to server!";
					if(Visibility==Visibility.Hidden)
					{
						this.Close();	
					}
				}));				
			}
		}

		private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// A null fileStr means the download failed; the status was already set in DoWork.
			if(fileStr != null)
			{
				DecoderString();
				if(newVersion==false)
				{
					statusTextBlock.Text = "Version " + newVersionStr + " is up to date.";
					if(Visibility==Visibility.Hidden)
					{
						this.Close();
					}
				}
				else
				{
					statusTextBlock.Text = "New version " + newVersionStr + " available.";
					linkTextBlock.Visibility = Visibility.Visible;
					// A hidden (silent) window becomes visible only when an update exists.
					if(Visibility==Visibility.Hidden)
					{
						this.Visibility=Visibility.Visible;
					}
				}
			}
		}

		private void DecoderString()
		{
			using (StringReader sr = new StringReader(fileStr))
			{
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					DecoderLine(line);
				}
			}
		}

		private void DecoderLine(string line)
		{
			if(line.Contains("Version:"))
			{
				DecodeVersion(line);
			}
			else if(line.Contains("Download:"))
			{
				DecodeUrl(line);
			}
		}

		private void DecodeVersion(string line)
		{
			// Splitting "Version: 2.1.3" on spaces and dots gives ["Version:", "2", "1", "3"];
			// fewer than four parts throws on indexing.
			string[] subStrings = line.Split(new char[]{' ', '.'});
			uint major = StrToUInt32(subStrings[1]);
			uint minor = StrToUInt32(subStrings[2]);
			uint patch = StrToUInt32(subStrings[3]);
			
			// 2.1.3 packs to 0x02010003, with the major number in bits 24 and up, the minor number
			// in bits 16 to 23 and the patch number in the low 16 bits.
			uint newValue = (major << 24) | (minor << 16) | (patch);
			// Declared const, so Version.Major, Minor and BugFix must be compile-time constants.
			const uint curValue = ((Version.Major << 24) | (Version.Minor << 16) | Version.BugFix);
			if (newValue > curValue)
			{
				newVersion = true;
				newVersionStr =	major.ToString() + "." + minor.ToString() + "." + patch.ToString();
			}
			else
			{
				// When the server version is not newer, the running version is shown instead.
				newVersionStr = Version.Major.ToString() + "." +  Version.Minor.ToString() + "." +  Version.BugFix.ToString();
			}
		}

		private uint StrToUInt32(string str)
		{
			try
			{
				// Unparseable text yields 0, which makes that part compare as lower.
				return Convert.ToUInt32(str);
			}
			catch(Exception)
			{
				return 0;
			}
		}

		private void DecodeUrl(string line)
		{
		
			string[] subStrings = line.Split(' ');
			// The second space-separated token on a "Download:" line becomes the link target.
			webSiteLink.NavigateUri = new Uri(subStrings[1]);
		}

		private void webSiteLink_Click(object sender, RoutedEventArgs e)
		{
			Uri uri = webSiteLink.NavigateUri;
			// Only absolute http or https URIs are opened, through the shell.
			if(uri != null && uri.IsAbsoluteUri && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
			{
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri.ToString()) { UseShellExecute = true });
			}
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			SetPosition();
		}
	}
}
