/*
 * Keeps per-device license keys in License.txt under the user's application-data folder. A license
 * file holds a "[license]" header followed by alternating device and key lines. InstallLicense
 * reads the new file into NewKeyList, then the active file into KeyList, lets the new keys
 * override, and rewrites the active file. Failures show a message box and return one of the
 * negative codes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;

namespace LogStormStudio.Wnd.License
{
	class AddLicense
	{
		Dictionary<string, string> KeyList = new Dictionary<string, string>();
		Dictionary<string, string> NewKeyList = new Dictionary<string, string>();

		const int LIC_FILE_NOT_FOUND=-1;
		const int NO_LIC_HEADER=-2;
		const int APP_DIR_CREATION_FAILED=-3;

		string LicFileDirStr = "";
		string LicFileStr = "";
		
		StreamReader LicFileStream;
		StreamReader NewLicFileStream;
		StreamWriter WrFileStream;
		string	line="";

		/// <summary>
		/// Also sets LicFileStr, which InstallLicense later writes to, so this must run before
		/// writing. A missing file is not an error and leaves KeyList as it was.
		/// </summary>
		int ReadKeys()
		{
			int MyRes = 0;
			
			LicFileDirStr = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			LicFileDirStr = LicFileDirStr + @"\LanroTec\LogStormStudio";
			LicFileStr = LicFileDirStr + @"\License.txt";

			//Create directory for application settings
			try
			{
				if (!Directory.Exists(LicFileDirStr))
				{
					Directory.CreateDirectory(LicFileDirStr);
				}
			}
			catch(Exception)
			{
				string ErrStr = "Failed to access directory " + LicFileDirStr;
				MessageBox.Show(ErrStr, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return APP_DIR_CREATION_FAILED;
			}
			
			//Read keys from license file
			if (File.Exists(LicFileStr))
			{
				LicFileStream = new StreamReader(LicFileStr, System.Text.Encoding.ASCII, false, 65536);

				using (LicFileStream)
				{
					// A file without a header line returns NO_LIC_HEADER and no keys are read.
					if((MyRes=FindHeader(LicFileStream))!=0)
					{
						return MyRes;
					}

					if((MyRes=ReadKeys(LicFileStream, ref KeyList))!=0)
					{
						return MyRes;
					}
				}	
			}
			return MyRes;
		}
		
		public void GetKeys(ref Dictionary<string,string> dic)
		{
			if(ReadKeys()==0)
			{
				// dic is set only on success and then refers to this object's own KeyList
				// instance.
				dic = KeyList;
			}
		}
		
		public int InstallLicense(string fileName)
		{
			int MyRes = 0;

			try
			{
				//Read keys from license file that is beeing installed
				if (File.Exists(fileName))
				{
					NewLicFileStream = new StreamReader(fileName, System.Text.Encoding.ASCII, false, 65536);

					using (NewLicFileStream)
					{
						if((MyRes=FindHeader(NewLicFileStream))!=0)
						{
							return MyRes;
						}

						if((MyRes=ReadKeys(NewLicFileStream, ref NewKeyList))!=0)
						{
							return MyRes;
						}
					}
				}
				else
				{
					string ErrStr = "Failed to open license file " + fileName;
					MessageBox.Show(ErrStr, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					return LIC_FILE_NOT_FOUND;
				}

				//Read keys from active license file
				if((MyRes=ReadKeys())!=0)
				{
					return MyRes;
				}

				//Merge the two keylists
				MergeKeys();

				//Write merged keyslist to file
				WrFileStream = new StreamWriter(LicFileStr, false, System.Text.Encoding.ASCII, 65536);
				using (WrFileStream)
				{
					if((MyRes=WriteKeys())!=0)
					{
						return MyRes;
					}
				}
			}
			catch (Exception)
			{
				string ErrStr = "Failed to open license file.";
				MessageBox.Show(ErrStr, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			return MyRes;
		}

		private int FindHeader(StreamReader stream)
		{
			while(!stream.EndOfStream)
			{
				line = stream.ReadLine();
				// Contains matches the header anywhere in a line; all lines before it are skipped.
				if (line.Contains("[license]"))
				{
					return 0;
				}
			}
			return NO_LIC_HEADER;
		}
		
		private int ReadKeys(StreamReader stream, ref Dictionary<string, string> dic)
		{
			string device="";
			string key="";
			while(!stream.EndOfStream)
			{
				device = stream.ReadLine();
				// Lines are taken in pairs. If the file ends after a device line, ReadLine returns
				// null and that device is stored with a null key.
				key = stream.ReadLine();

				// For a repeated device the first key is kept and the user is warned.
				if(dic.ContainsKey(device))
				{
					string WarnStr = "The license file contains multiple licenses for device with serial number " + device + ".\n";
					WarnStr += "The first license will be used.";
					MessageBox.Show(WarnStr, "LOG Storm Studio", MessageBoxButton.OK, MessageBoxImage.Warning);
				}
				else
				{
					dic.Add(device, key);
				}
			}
			return 0;
		}

		private int MergeKeys()
		{
			foreach(string device in NewKeyList.Keys)
			{
				if(KeyList.ContainsKey(device))
				{
					// For a device present in both files, the newly installed key wins.
					KeyList[device]=NewKeyList[device];
				}
				else
				{
					KeyList.Add(device, NewKeyList[device]);
				}
			}
			return 0;	
		}
		
		private int WriteKeys()
		{
			// The header goes first so FindHeader finds it when the file is read back.
			WrFileStream.WriteLine("[license]");//this must be the first line

			foreach(string device in KeyList.Keys)
			{
				WrFileStream.WriteLine(device);
				WrFileStream.WriteLine(KeyList[device]);
			}
			return 0;
		}
	}
}
