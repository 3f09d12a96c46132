/*
 * Loads a project file in two request rounds through cmdEnc, and each round is answered by a
 * callback on msgLoadPrjFileHandler. The constructor reports progress to the output pane, stops
 * with an error if the file is missing, subscribes SyntaxCheckMsg and sends the first request with
 * true. On a successful reply, ReadCfgFile parses the file locally with ReadSections, subscribes
 * ReadPrjFileMsg and sends the second request with false. It then updates the main window's
 * project state, output and project folders, run history and recent files. Each callback
 * unsubscribes itself, and the UI work is marshalled to the dispatcher thread.
 */
using LogStormStudio.Ctrl.NamedPipes.MsgDisp;
using LogStormStudio.Uc.Output;
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;


namespace LogStormStudio.Ctrl.PrjFile
{
    class LoadPrjFile : DispatcherObject
    {
        StreamReader file;
        string fileName = "";

        public LoadPrjFile(string FileName)
        {
            fileName = FileName;

            MainWnd MainWnd = (MainWnd)Application.Current.MainWindow;
            OutputUC OutputWnd = MainWnd.Output;

            OutputWnd.Write("Loading project file:\n");

            if (!File.Exists(FileName))
            {
                string msg = "Failed to open file " + FileName + "\n";

                OutputWnd.Write("   " + msg, OutputUC.OUTPUT_TYPE.OUTPUT_ERROR);
                MessageBox.Show(msg, "Project File error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            OutputWnd.Write("   Checking file syntax...");

            // Subscribing before the request is sent means the reply cannot arrive before the
            // handler is attached.
            MainWnd.mainCtrl.msgDisp.msgLoadPrjFileHandler.handler += new MsgLoadPrjFile.Handler(SyntaxCheckMsg);
            MainWnd.mainCtrl.cmdEnc.LoadPrjFile(FileName, true);
        }

        /// <summary>
        /// Entry point for the first reply; the configuration is read only when the syntax check
        /// reports success.
        /// </summary>
        public void SyntaxCheckMsg(bool Success)
        {
            if (SyntaxCheck(Success) == 0)
            {
                ReadCfgFile();
            }
        }

        private int SyntaxCheck(bool Success)
        {
            int res = 0;

            // Invoke is synchronous, so res set inside the delegate is already final when it is
            // returned below.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate ()
                {
                    CheckSuccess(Success);

                    MainWnd MainWnd = (MainWnd)Application.Current.MainWindow;
                    // Removing a new delegate for the same target and method detaches the one
                    // added in the constructor, because delegate equality compares target and
                    // method.
                    MainWnd.mainCtrl.msgDisp.msgLoadPrjFileHandler.handler -= new MsgLoadPrjFile.Handler(SyntaxCheckMsg);

                    if (!Success)
                    {
                        res = -1;
                    }
                })
            );

            return res;
        }

        private void CheckSuccess(bool Success)
        {
            OutputUC OutputWnd = MainWnd.Output;

            if (Success)
            {
                OutputWnd.Write("done.\n");
            }
            else
            {
                OutputWnd.Write("failed!\n");

                // On failure the load log is copied into the output pane, one indented line per
                // log line.
                DisplayLogFile();
            }
        }

        private void DisplayLogFile()
        {
            OutputUC OutputWnd = MainWnd.Output;

            string LogFile = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ByteParadigm\LogStormStudio\LoadPrjFile.log";

            try
            {
                // A missing or unreadable log is skipped silently by the catches below.
                file = new StreamReader(LogFile);

                OutputWnd.Write("\r\n");

                string line;
                while ((line = file.ReadLine()) != null)
                {
                    OutputWnd.Write(" " + line + "\n");
                }

                OutputWnd.Write("\r\n");

                file.Close();
            }
            catch (FileNotFoundException)
            {
            }
            catch (Exception)
            {
            }
        }

        private void ReadCfgFile()
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate ()
                {
                    OutputUC OutputWnd = MainWnd.Output;

                    OutputWnd.Write("   Loading configuration file...");

                    int res = 0;

                    MainWnd mainWnd = (MainWnd)Application.Current.MainWindow;

                    try
                    {
                        // Reads as ASCII, with no byte-order-mark detection and a 64 KiB buffer.
                        file = new StreamReader(fileName, System.Text.Encoding.ASCII, false, 65536);

                        ReadSections ReadSections = new ReadSections();
                        res = ReadSections.Read(file);

                        // The second request is sent whatever ReadSections returned; its reply
                        // only detaches ReadPrjFileMsg.
                        mainWnd.mainCtrl.msgDisp.msgLoadPrjFileHandler.handler += new MsgLoadPrjFile.Handler(ReadPrjFileMsg);
                        mainWnd.mainCtrl.cmdEnc.LoadPrjFile(fileName, false);

                        if (res == 0)
                        {
                            mainWnd.registry.SetProjectFileName(fileName);
                        }

                        // The project counts as loaded only when parsing returned 0, and it is
                        // marked modified otherwise.
                        mainWnd.ProjectLoaded(res == 0);
                        mainWnd.ProjectModified(!(res == 0));
                        if (res == 0)
                        {
                            mainWnd.SetProjectName(fileName);
                        }

                        // Worked example: C:\work\demo.prj gives the output folder C:\work\demo,
                        // and its parent C:\work becomes the project folder.
                        mainWnd.configStore.logging.OutputDir = GetOutputDir(fileName);
                        mainWnd.configStore.logging.ProjectDir = GetProjectDir(mainWnd.configStore.logging.OutputDir);

                        mainWnd.RunHistory.Populate(true);
                    }
                    catch (FileNotFoundException)
                    {
                        /* MessageBox.Show method displays message dialog. */
                        string msg = "File " + fileName + " not found.";
                        MessageBox.Show(msg, "File not found", MessageBoxButton.OK, MessageBoxImage.Hand);

                        res = -1;
                    }
                    catch (Exception)
                    {
                        /* MessageBox.Show method displays message dialog. */
                        string msg = "Error on line " + ReadSupport.LineNr + " in file " + fileName;
                        MessageBox.Show(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                        res = -1;
                    }
                    // Closes the reader on both the success path and the exception paths.
                    if (file != null)
                    {
                        file.Close();
                    }

                    if (res == 0)
                    {
                        OutputWnd.Write("done.\n\n");

                        // Only successful loads are added to the recent files list.
                        mainWnd.RecentFilesList.Push(fileName);                        
                    }
                    else
                    {
                        OutputWnd.Write("failed!\n\n");
                    }
                })
            );
        }

        /// <summary>
        /// Handles the second reply; it only detaches itself.
        /// </summary>
        public void ReadPrjFileMsg(bool Success)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate ()
                {
                    MainWnd MainWnd = (MainWnd)Application.Current.MainWindow;
                    MainWnd.mainCtrl.msgDisp.msgLoadPrjFileHandler.handler -= new MsgLoadPrjFile.Handler(ReadPrjFileMsg);
                })
            );
        }

        private string GetOutputDir(string FileName)
        {
            int idx = 0;

            // The extension is removed only when the last dot follows the last backslash:
            // C:\p\demo.prj becomes C:\p\demo, while C:\a.b\demo is returned unchanged.
            if ((idx = FileName.LastIndexOf(".")) > FileName.LastIndexOf("\\"))
            {
                return FileName.Substring(0, idx);
            }

            return FileName;
        }

        private string GetProjectDir(string FileName)
        {
            int idx = 0;

            // Returns everything before the last backslash, or the input unchanged when there is
            // none.
            if ((idx = FileName.LastIndexOf("\\")) >= 0)
            {
                return FileName.Substring(0, idx);
            }

            return FileName;
        }
    }
}
