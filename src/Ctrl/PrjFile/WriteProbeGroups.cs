/*
 * Writes the "[ProbeGroupsCfg]" section: one "Group = " line for each entry of
 * configStore.groupList, holding its quoted name, its quoted probe string and a format token.
 */
using System;
using System.Windows;

namespace LogStormStudio.Ctrl.PrjFile
{
	//
	// Probe groups configuration
	//
	internal class WriteProbeGroups : WriteSection
	{
		public override void WriteHeader()
		{
			msg = "##############################\n";
			msg += "# Probe Groups Configuration #\n";
			msg += "##############################\n";
			msg += "\n";

			file.Write(msg); 
		}

		public override void WriteData()
		{
			msg = "[ProbeGroupsCfg]\n";
			// With an empty group list the section holds only its heading line and the closing
			// blank line.
			for (int number = 0; number < configStore.groupList.Count; number++)
			{
				msg += "Group = ";
				msg += "\"" + configStore.groupList[number].Name.ToString() + "\" ";
				msg += "\"" + configStore.groupList[number].ProbesStr.ToString() + "\" ";
				msg += FormatToString(configStore.groupList[number].Format) + "\n";
			}
			
			msg += "\n";
			
			file.Write(msg); 
		}

		/// <summary>
		/// Any format value other than the three known constants is written as "Hex", the same
		/// token as hexadecimal.
		/// </summary>
		private String FormatToString(UInt32 format)
		{
			switch (format)
			{
				case Configuration.Group.FORMAT_BINARY:
					{
						return "Bin";
					}
				case Configuration.Group.FORMAT_HEXADECIMAL:
					{
						return "Hex";
					}
				case Configuration.Group.FORMAT_INTEGER:
					{
						return "Int";
					}
				default:
					return "Hex";
			}
		}
	}
}
