/*
 * Saves the project in its constructor: it writes all sections to the file, then subscribes to the
 * load-reply message and asks the other side to load the saved file. After that it derives the
 * output and project directories from the file name and updates the main window's project state,
 * recent files and run history. On any exception it reports the error, unsubscribes and closes the
 * file. ReadPrjFileMsg handles the reply on the UI thread and removes its own subscription.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using LogStormStudio.Uc.Output;
using LogStormStudio.Ctrl.NamedPipes;
using LogStormStudio.Ctrl.NamedPipes.MsgDisp;

namespace LogStormStudio.Ctrl.PrjFile
{
	internal class SavePrjFile : DispatcherObject
	{
		private StreamWriter file = null;
		private String      fileName = "";

		//****************************************************************************
		
		public SavePrjFile(String FileName)
		{
			fileName = FileName;
		
			MainWnd mainWnd = (MainWnd)Application.Current.MainWindow;

			OutputUC output = MainWnd.Output;

			output.Write("Saving project file...");

			try
			{
				file = new StreamWriter(fileName);

				WriteSections secs = new WriteSections();

				secs.Write(file);

				file.Close();

				// The handler is attached before LoadPrjFile is sent, so the reply to the request
				// finds it in place.
				mainWnd.mainCtrl.msgDisp.msgLoadPrjFileHandler.handler += new MsgLoadPrjFile.Handler(ReadPrjFileMsg);

				mainWnd.mainCtrl.cmdEnc.LoadPrjFile(fileName, false);

				// For C:\p\a.prj the output dir is C:\p\a, and the project dir is its parent,
				// C:\p.
				mainWnd.configStore.logging.OutputDir = GetOutputDir(fileName);
				mainWnd.configStore.logging.ProjectDir = GetProjectDir(mainWnd.configStore.logging.OutputDir);

				mainWnd.ProjectLoaded(true);
				mainWnd.ProjectModified(false);
				mainWnd.SetProjectName(fileName);
				mainWnd.RecentFilesList.Push(fileName);
				mainWnd.RunHistory.Populate(true);
			}
			catch (Exception)
			{
				MessageBox.Show("Unable to create project file \"" + fileName + "\"", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				// Removing with a new delegate works because removal matches by target and method.
				// It does nothing if the subscription was never made.
				mainWnd.mainCtrl.msgDisp.msgLoadPrjFileHandler.handler -= new MsgLoadPrjFile.Handler(ReadPrjFileMsg);
				if (file != null)
				{
					file.Close();
				}
				output.Write("failed!\n\n");
				return;
			}
		}

		//****************************************************************************
		
		private String GetOutputDir(String FileName)
		{
		int  inx = 0;

			// A name without a dot after the last '\' is returned unchanged.
			if ((inx = FileName.LastIndexOf(".")) <= FileName.LastIndexOf("\\"))
			{
				return FileName;
			}

			return FileName.Substring(0, inx);
		}

		//****************************************************************************
		
		private String GetProjectDir(String FileName)
		{
		int  inx = 0;

			if ((inx = FileName.LastIndexOf("\\")) < 0)
			{
				return FileName;
			}

			return FileName.Substring(0, inx);
		}
		
		//****************************************************************************
		
		public void ReadPrjFileMsg(bool Success)
		{
			// The reply may come from another thread, so the UI work runs through this object's
			// Dispatcher; Invoke blocks the caller until it finishes.
			Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
			{
				MainWnd mainWnd = (MainWnd)Application.Current.MainWindow;

				// One-shot subscription: the handler is detached on the first reply, whatever
				// Success says.
				mainWnd.mainCtrl.msgDisp.msgLoadPrjFileHandler.handler -= new MsgLoadPrjFile.Handler(ReadPrjFileMsg);

				OutputUC output = MainWnd.Output;

				output.Write("done.\n\n");
			});
		}
	}
}
