/*
 * Parses one project-file line per ReadLine call into a field name and a list of values, held in
 * static fields that the next call overwrites. Lines that are empty, start with '#' or '[' after
 * spaces, or are read with DecodeLine false leave field empty and values cleared. Only spaces
 * count as blanks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;

namespace LogStormStudio.Ctrl.PrjFile
{
	internal static class ReadSupport
	{
		static public string line = "";
		static public string field = "";

		public struct value_struct
		{
			public string Data;
			public bool IsString;
		};
		static public List<value_struct> values = new List<value_struct>();

		static private bool ReadingString = false;

		/// <summary>
		/// Starts at -1 so the first line read is numbered 0.
		/// </summary>
		static public int LineNr = -1;

		static public void ReadLine(StreamReader file, bool DecodeLine)
		{
			line = file.ReadLine();
			LineNr++;

			field = "";
			
			values.Clear();
			value_struct value;

			bool EmptyValueString = false;
			if (!IsEmpty(line) && !IsComment(line) && !IsSection(line) && DecodeLine)
			{
				int i = 0;
				int j = 0;

				for (; (i < line.Length) && (line[i] == ' '); i++);
				j = i;
				for (; (i < line.Length) && (line[i] != ' ') && (line[i] != '='); i++);

				// The field ends at the first space or '='; for the line Name = "SPI 1", field is
				// Name and values holds one entry, SPI 1, with IsString true.
				field = line.Substring(j, i - j);

				if (!IsEmpty(field))
				{
					for (; (i < line.Length) && (line[i] != '='); i++);
					if ((i < line.Length) && (line[i] == '='))
						i++;

					// Unquoted values are split at spaces, so SerialLinesNr = 2 3 gives two
					// values, 2 and 3; a quoted value runs to the next quote and may hold spaces,
					// and two adjacent quotes give an empty string value.
					while (i < line.Length)
					{
						ReadingString = false;
						EmptyValueString = false;

						for (; (i < line.Length) && (line[i] == ' '); i++);

						if (i < line.Length)
						{
							ReadingString = line[i] == '"';
							char delimiter = ' ';

							if (ReadingString)
							{
								j = i = i + 1;

								if (line[j] == '"')
									EmptyValueString = true;
								else
								{
									i++;
									delimiter = '"';
								}
							}
							else
							{
								j = i;
								delimiter = ' ';
							}

							if (EmptyValueString)
								value.Data = "";
							else
							{
								for (; (i < line.Length) && (line[i] != delimiter); i++);

								value.Data = line.Substring(j, i - j);
							}

							value.IsString = ReadingString;
							values.Add(value);

							i++;
						}
					}
				}
			}
		}

		static public bool IsEmpty(string str)
		{
			return (str.Length == 0);
		}

		/// <summary>
		/// Returns ' ' for an empty or all-space string, so such a line is neither comment nor
		/// section.
		/// </summary>
		static char FindFirstChar(string str)
		{
			char findChar = ' ';
			int i = 0;

			for (; (i < str.Length) && (str[i] == ' '); i++);

			if (i < str.Length)
				findChar = str[i];

			return findChar;
		}

		static int FindDot(string str)
		{
			int dotPos = -1;
			int pos = 0;

			for (; (pos < str.Length) && (str[pos] != '.'); pos++);

			if (pos < str.Length)
				dotPos = pos;

			return dotPos;
		}

		/// <summary>
		/// "12.5" gives 12; no dot, or a dot at position 0, gives 0.
		/// </summary>
		static public UInt32 GetIntPartFromFloat(string str)
		{
			UInt32 ret = 0;
			int DotPos = FindDot(str);

			if (DotPos > 0)
			{
				string NrStr = str.Substring(0, DotPos);
				ret = UInt32.Parse(NrStr);
			}

			return ret;
		}

		/// <summary>
		/// Parses everything after the dot as one integer, so "12.5" and "12.05" both give 5.
		/// </summary>
		static public UInt32 GetDecPartFromFloat(string str)
		{
			UInt32 ret = 0;
			int DotPos = FindDot(str);

			if (DotPos > 0)
			{
				string nr_str = str.Substring(DotPos + 1, str.Count() - 1 - DotPos);
				ret = UInt32.Parse(nr_str);
			}

			return ret;
		}

		static public bool IsComment(string str)
		{
			return FindFirstChar(str) == '#';
		}

		static public bool IsSection(string str)
		{
			return FindFirstChar(str) == '[';
		}
	}
}
