using System.Windows;
using Microsoft.Win32;
using System.IO;
using LogStormStudio.Ctrl.Configuration;
using LogStormStudio.Ctrl.PrjFile;
using LogStormStudio.Wnd.Search;
using LogStormStudio.Wnd.DevSel;
using LogStormStudio.Wnd.OokiiDialogs;

namespace LogStormStudio.Wnd.Main
{
	/// <summary>
	/// Captures the main window when constructed. The cast requires Application.Current.MainWindow
	/// to already be a MainWnd.
	/// </summary>
	public class Commands
	{
		MainWnd mw;

		public Commands()
		{
			mw = (MainWnd)Application.Current.MainWindow;
		}

		/// <summary>
		/// Prompts only when a named project is modified. Cancel in either dialog leaves the
		/// current project untouched.
		/// </summary>
		public void New()
		{
			bool MyRes = false;

			//Check if project has been modified.
			Registry registry = mw.registry;
			// An unnamed project is never prompted for, so its changes are discarded.
			if((registry.ProjectFileName!="")&&registry.ProjectModified)
			{
				MessageBoxResult result = MessageBox.Show("Project has been modified, save first?", "Save project ?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
				switch(result)
				{
					case MessageBoxResult.Yes:
						MyRes=true;
						break;
					case MessageBoxResult.No:
						break;
					// Cancel, or closing the box, aborts the whole command.
					default:
						return;
				}
			}

			//Prompt for new project file name if the MyRes flag is set
			bool? FileRes = true;
			if(MyRes)
			{
				SaveFileDialog dlg = new SaveFileDialog();
				dlg.Title = "Save Project";
				dlg.FileName = registry.ProjectFileName;// Default file name
				dlg.DefaultExt = ".lsp";// Default file extension
				dlg.Filter = "Log Storm Project Files (*.lsp)|*.lsp|All Files (*.*)|*.*";
			
				FileRes = dlg.ShowDialog();
				
				if (FileRes==true)
				{	
					//store project name in registry.
					registry.ProjectFileName = dlg.FileName;
					new SavePrjFile(registry.ProjectFileName);
				}
			}

			// FileRes stays true when no save was requested, so the reset still runs.
			if (FileRes==true)
			{
				//This is now a new file
				registry.ProjectFileName="";	//No previous project exists
				// With ProjectFileName empty, Run refuses to start until the project is saved
				// under a name.
				registry.ProjectModified = true;
				
				//Reset to default values
				mw.configStore.Reset();
				mw.ClearGui();

				mw.ProjectLoaded(false);
				mw.ProjectModified(true);
				mw.RaiseNewProjectEvent();
			}
		}

		/// <summary>
		/// Defaults are restored before LoadPrjFile, so settings absent from the file keep their
		/// defaults rather than the previous project's values.
		/// </summary>
		public void Load()
		{
			//--------------------------------
			//load requested project file
			VistaOpenFileDialog dlg = new VistaOpenFileDialog();
			
			dlg.Filter = "Log Storm Project Files (*.lsp)|*.lsp|All Files (*.*)|*.*";
			dlg.FileName = mw.registry.ProjectFileName;// Default file name
			dlg.DefaultExt = ".lsp";// Default file extension

			if(dlg.ShowDialog(null).Value)
			{
				//Reset to default values
				mw.configStore.Reset();
				mw.ClearGui();
				
				//--------------------------------
				//store project name in registry.
				mw.registry.SetProjectFileName(dlg.FileName);

				//--------------------------------
				//load requested project file, no error check
				new LoadPrjFile(mw.registry.ProjectFileName);

				mw.RaiseNewProjectEvent();
			}
		}

		/// <summary>
		/// Returns 0 once saved, and -1 only when the save-as dialog is cancelled.
		/// </summary>
		public int SaveProject()
		{
			int retVal = 0;

			//--------------------------------
			//Write to current file if a project file exists
			if(mw.registry.ProjectFileName!="")
			{
				new SavePrjFile(mw.registry.ProjectFileName);
			}
			//--------------------------------
			//No project exists, do a "save as" instead
			else
			{
				retVal=SaveProjectAs();
			}
			return retVal;
		}

		public int SaveProjectAs()
		{
			int retVal = 0;

			//--------------------------------
			//Save the project with a new name
			VistaSaveFileDialog dlg = new VistaSaveFileDialog();

			dlg.Filter = "Log Storm Project Files (*.lsp)|*.lsp|All Files (*.*)|*.*";
			dlg.FileName = mw.registry.ProjectFileName;// Default file name
			dlg.DefaultExt = ".lsp";// Default file extension

			if(dlg.ShowDialog(null).Value)
			{
				//--------------------------------
				//store project name in registry.
				mw.registry.SetProjectFileName(dlg.FileName);

				new SavePrjFile(mw.registry.ProjectFileName);
			}
			else
			{
				retVal = -1;
			}

			return retVal;
		}

		public void Find()
		{
			mw.mainCtrl.findWnd.MakeVisible();
		}

		public void FindNext()
		{
			mw.mainCtrl.findWnd.FindNext();
		}

		public void FindPrevious()
		{
			mw.mainCtrl.findWnd.FindPrevious();
		}

		public void GoTo()
		{
			mw.mainCtrl.goToWnd.MakeVisible();
		}

		/// <summary>
		/// Returns the device window's result. Run treats any non-zero value as failure and stops.
		/// </summary>
		public int SelDev()
		{
			DevSelWnd DevWnd = new DevSelWnd();
			SetPosition(DevWnd);

			return DevWnd.ShowWindow();
		}

		/// <summary>
		/// Checks run in this order: idle, project named, project saved, device selected, output
		/// directory usable. Any refusal returns without starting.
		/// </summary>
		public void Run()
		{
			// Shadows the field; both refer to the same main window.
			MainWnd mw = (MainWnd)Application.Current.MainWindow;

			//Ignore command if the application is not idle
			if(!mw.mainCtrl.IsIdle()) return;

			//Abort an warn if no project file exists
			if(mw.registry.ProjectFileName==string.Empty)
			{
				MessageBox.Show("\nNo project file defined, please load a project file first.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			//Save the project file automatically before running
			if(mw.registry.ProjectModified)
			{
				//Warn if the project hasn't been saved.
				string WarnStr = "Project has been modified.\n";
				WarnStr += "Click 'OK' to save the project and continue, click 'Cancel' otherwise.\n";
				if(MessageBox.Show(WarnStr, "Project file not saved...", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
				{
					return;
				}

				//Press on ...
				if(mw.commands.SaveProject() != 0)// Failed to save file.
				{
					return;
				}
			}

			//Automatically show the Select Device window if no device is selected
			if(mw.registry.SelectedDevice == string.Empty)
			{
				//Ask whether a device should be selected.
				string WarnStr = "No device connected.\n";
				WarnStr += "Click 'OK' to select a device and continue, click 'Cancel' otherwise.\n";
				if (MessageBox.Show(WarnStr, "No device connected...", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
				{
					return;
				}

				//Press on ...
				if (mw.commands.SelDev() != 0)// Failed to connect to device.
				{
					return;
				}
			}

			//Check writability of output directory
			if(!CanAccessOutputDir())
			{
				return;
			}

			//----------------------------------------------
			//start logging
			mw.mainCtrl.Start();
		}

		public void Stop()
		{
			MainWnd mw = (MainWnd)Application.Current.MainWindow;

			mw.mainCtrl.Stop();
		}

		public void GTKWave()
		{
			mw.mainCtrl.GTKWave();
		}

		public void Decoders()
		{
			mw.mainCtrl.Decoders();
		}

		private bool CanAccessOutputDir()
		{
			bool MyRes = true;
			MainWnd mw = (MainWnd)Application.Current.MainWindow;

			//Try to create directory
			try
			{	
				// CreateDirectory does nothing for an existing directory, so an existing one
				// passes without a write test.
				Directory.CreateDirectory(mw.configStore.logging.OutputDir);
    		}
   			catch (IOException)
   			{
				MyRes = false;
				string ErrStr = "Unable to create directory ";
				ErrStr += mw.configStore.logging.OutputDir.ToString();
				ErrStr +=".";
				MessageBox.Show(ErrStr, "Directory creation error...", MessageBoxButton.OK, MessageBoxImage.Error);
    		}
   			catch (System.Exception ex)
   			{
				MyRes = false;
				MessageBox.Show(ex.ToString(),"", MessageBoxButton.OK, MessageBoxImage.Error);
    		}
			return MyRes;
		}
		
		/// <summary>
		/// Centres Wnd over the main window. When maximized, mw.Left/Top are not used. Example:
		/// main 1200 wide, Wnd 400 gives Left = 400, plus mw.Left when not maximized.
		/// </summary>
		private void SetPosition(Window Wnd)
		{
			Window mw = Application.Current.MainWindow;;
			if(mw.WindowState == WindowState.Maximized)
			{
				Wnd.Left = (mw.ActualWidth - Wnd.ActualWidth) / 2;
				Wnd.Top = (mw.ActualHeight - Wnd.ActualHeight) / 2;
			}
			else
			{
				Wnd.Left = mw.Left + (mw.ActualWidth - Wnd.ActualWidth) / 2;
				Wnd.Top = mw.Top + (mw.ActualHeight - Wnd.ActualHeight) / 2;
			}
		}
	}
}
