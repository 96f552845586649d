// IniFile.cs
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;

namespace LOTO6
{
	/// <summary>
	/// Loads a text settings file as a list of lines, lets callers read, write and delete
	/// "key=value" entries inside one "[section]" at a time, and writes the list back only when
	/// SaveToFile is called. SetCurrentSection must come first: it records the section name, the
	/// index of the first line after its header, and how many lines run up to the next line
	/// starting with '['. Key lookups, writes and deletes stay inside that range and keep the count
	/// current. Typed getters parse the text FindValue returns and fall back to the given default,
	/// while setters format a value and pass it to SetValue. A missing section is appended at the
	/// end of the list on the first write, and IniFileException reports calls made before a section
	/// is chosen.
	/// </summary>
	class IniFileException : Exception
	{
		public IniFileException(string message)
			: base(message)
		{
		}
	}
	
	class IniFile
	{
		/// <summary>
		/// The whole file, one entry per line without line endings; edits change only this list
		/// until SaveToFile.
		/// </summary>
		List<string> lines;
		string section;
		/// <summary>
		/// -1 while the current section has no header in lines, otherwise the index just after the
		/// header.
		/// </summary>
		int sectionStartIndex = -1;
		/// <summary>
		/// Lines from sectionStartIndex up to, not including, the next line starting with '[' or
		/// the end of the list.
		/// </summary>
		int sectionCount;

		string fileName;
		
		public IniFile(string fileName)
		{
			if (File.Exists(fileName))
			{
				lines = new List<string>(File.ReadAllLines(fileName));
			}
			else
			{
				// A bare file name gives an empty directory name: the file goes into the current folder.
				string directoryName = Path.GetDirectoryName(fileName);
				// The folder is created here at construction, even if the file is never saved.
				if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
				{
					Directory.CreateDirectory(directoryName);
				}
				lines = new List<string>();
			}
			
			this.fileName = fileName;
		}
		
		public void SaveToFile()
		{
			using (StreamWriter writer = File.CreateText(fileName))
			{
				foreach (string line in lines)
				{
					writer.WriteLine(line);
				}
			}
		}
		
		int FindSection(string section, out int count)
		{
			count = 0;
			int index;
			string sectionMatch = "[" + section + "]";
			index = 0;
			while (index < lines.Count)
			{
				string text = lines[index];
				// The header must begin the line; anything after the closing bracket is ignored.
				if (text.IndexOf(sectionMatch) == 0)
				{
					count = 0;
					int i = index + 1;
					while (i < lines.Count)
					{
						// The length check keeps empty lines from being indexed; they count as
						// body lines of this section.
						if (lines[i].Length > 0 && lines[i][0] == '[')
							break;
						i++;
						count++;
					}
					break;
				}
				index++;
			}
			
			if (index >= lines.Count)
			{
				return -1;
			}
			return index + 1;
		}
		
		public List<string> GetSectionLines()
		{
			if (section == null)
			{
				throw new IniFileException("Section is not specified");
			}
			
			List<string> ret = null;
			if (sectionCount > 0)
			{
				// GetRange returns a copy, so edits to the result leave the file untouched, unlike
				// the live list from GetAllLines.
				ret = lines.GetRange(sectionStartIndex, sectionCount);
			}
			else
			{
				ret = new List<string>();
			}
			return ret;
		}
		
		public List<string> GetAllLines()
		{
			return lines;
		}
		
		public bool SectionLinesExist()
		{
			return sectionStartIndex >= 0;
		}
		
		public void SetSectionLines(List<string> lines)
		{
			if (section == null)
			{
				throw new IniFileException("Section is not specified");
			}
			
			if (sectionStartIndex == -1)
			{
				AddSection(section);
			}
			
			if (sectionCount > 0)
			{
				this.lines.RemoveRange(sectionStartIndex, sectionCount);
				sectionCount = 0;
			}
			
			// sectionCount is 0 here, so this asks whether the body sits at the end of the list,
			// as after AddSection.
			if (sectionStartIndex + sectionCount >= this.lines.Count)
			{
				this.lines.AddRange(lines);
			}
			else
			{
				this.lines.InsertRange(sectionStartIndex, lines);
			}
			// The new lines are the whole body, so the blank line AddSection put there is not
			// kept.
			sectionCount = lines.Count;
		}
		
		public void SetCurrentSection(string section)
		{
			this.section = section;
			// Re-scans the list on each call, so switching back to a section after edits elsewhere
			// finds its new position.
			this.sectionStartIndex = FindSection(section, out sectionCount);
		}
		
		int GetInsertLineIndex()
		{
			if (sectionStartIndex == -1)
			{
				throw new IniFileException("IniFile: Section is not specified");
			}
			
			int index;
			// Scans back for the first blank line of the last run of blanks, so a new key lands
			// above the gap before the next section. Body 5..7 = "a=1","","" stops at 6; with no
			// blank line the result is 8, just past the body.
			index = sectionStartIndex + sectionCount - 1;
			while (index >= sectionStartIndex)
			{
				if (lines[index] == "" && (index - 1 < sectionStartIndex || lines[index-1] != ""))
				{
					break;
				}
				index--;
			}
			
			if (index < sectionStartIndex)
			{
				index = sectionStartIndex + sectionCount;
			}
			
			return index;
		}
		
		int FindValue(string key, ref string value)
		{
			int index = -1;
			if (sectionCount > 0)
			{
				int sectionEndIndex = sectionStartIndex + sectionCount - 1;
				// Captures from the first non-space character after '=' to the end of the cut
				// text.
				Regex reValue = new Regex(key + @"\s*=\s*(?<value>\S.*)");
				
				index = sectionStartIndex;
				while (index <= sectionEndIndex)
				{
					string text = lines[index];
					// Lines starting with "//" are skipped; elsewhere "//" and the rest are cut
					// off first, so a value cannot contain "//".
					int indexOfCommentStart = text.IndexOf("//");
					if (indexOfCommentStart != 0)
					{
						if (indexOfCommentStart > 0)
							text = text.Substring(0, indexOfCommentStart);
						
						// Checking the character after the key keeps key "Size" from matching
						// "SizeMax=3".
						if (text.IndexOf(key) == 0 && (text.Length == key.Length || text[key.Length] == '=' || char.IsWhiteSpace(text[key.Length])))
						{
							Match m = reValue.Match(text);
							if (m.Success)
							{
								value = m.Groups["value"].Value;
								value = value.Trim();
							}
							// The first line of the key (the key followed by '=', white space or the
							// end of the line) ends the search even if it has no "=value"; value then
							// keeps its prior content, which is how callers supply defaults.
							break;
						}
					}
					index++;
				}
				
				if (index > sectionEndIndex)
					index = -1;
			}
			
			return index;
		}
		
		public bool KeyExists(string key)
		{
			if (section == null)
			{
				throw new IniFileException("IniFile: Section is not specified");
			}
			
			bool ret = false;
			if (sectionStartIndex >= 0)
			{
				string value = "";
				int idx = FindValue(key, ref value);
				if (idx >= 0)
				{
					ret = true;
				}
			}
			return ret;
		}
		
		public void DeleteKey(string key)
		{
			if (section == null)
			{
				throw new IniFileException("IniFile: Section is not specified");
			}
			
			if (sectionStartIndex >= 0)
			{
				string value = "";
				int idx = FindValue(key, ref value);
				if (idx >= 0)
				{
					// Only the first matching line goes; later lines with the same key stay.
					this.lines.RemoveAt(idx);
					this.sectionCount--;
				}
			}
		}
		
		void SetValue(string key, string value)
		{
			if (section == null)
			{
				throw new IniFileException("IniFile: Section is not specified");
			}
			
			if (sectionStartIndex == -1)
			{
				AddSection(section);
			}
			
			string foundValue = "";
			int index = FindValue(key, ref foundValue);
			if (index >= 0)
			{
				// The whole line is rewritten, dropping its spacing and any trailing "//" comment.
				lines[index] = key + "=" + value;
			}
			else
			{
				index = GetInsertLineIndex();
				if (index >= lines.Count)
				{
					lines.Add(key + "=" + value);
				}
				else
				{
					lines.Insert(index, key + "=" + value);
				}
				sectionCount++;
			}
		}
		
		void AddSection(string section)
		{
			lines.Add("[" + section + "]");
			lines.Add("");
			sectionCount = 1;
			// The blank line is the only body line, so GetInsertLineIndex puts the first key above
			// it and a blank line stays last.
			sectionStartIndex = lines.Count - 1;
		}
		
		public string GetString(string key, string defaultValue)
		{
			string ret = defaultValue;
			// The result is ignored: a missing key, or no section chosen (sectionCount 0), leaves
			// ret as defaultValue.
			FindValue(key, ref ret);
			return ret;
		}
		
		public void SetString(string key, string value)
		{
			SetValue(key, value);
		}
		
		public int GetInt(string key, int defaultValue)
		{
			int ret;
			string strValue = "";
			FindValue(key, ref strValue);
			// Text written by the hex setters takes this branch: "0x1f" parses as 31. Other text
			// uses the current culture's decimal parse, and a missing key leaves "", which fails
			// and yields defaultValue.
			if (strValue.IndexOf("0x") == 0)
			{
				if (!int.TryParse(strValue.Substring(2), NumberStyles.AllowHexSpecifier, NumberFormatInfo.InvariantInfo, out ret))
				{
					ret = defaultValue;
				}
			}
			else
			{
				if (!int.TryParse(strValue, out ret))
				{
					ret = defaultValue;
				}
			}
			return ret;
		}
		
		public uint GetUInt(string key, uint defaultValue)
		{
			uint ret;
			string strValue = "";
			FindValue(key, ref strValue);
			if (strValue.IndexOf("0x") == 0)
			{
				if (!uint.TryParse(strValue.Substring(2), NumberStyles.AllowHexSpecifier, NumberFormatInfo.InvariantInfo, out ret))
				{
					ret = defaultValue;
				}
			}
			else
			{
				if (!uint.TryParse(strValue, out ret))
				{
					ret = defaultValue;
				}
			}
			return ret;
		}
		
		public byte GetByte(string key, byte defaultValue)
		{
			byte ret;
			string strValue = "";
			FindValue(key, ref strValue);
			if (strValue.IndexOf("0x") == 0)
			{
				// "0x100" overflows a byte, so the default is returned.
				if (!byte.TryParse(strValue.Substring(2), NumberStyles.AllowHexSpecifier, NumberFormatInfo.InvariantInfo, out ret))
				{
					ret = defaultValue;
				}
			}
			else
			{
				if (!byte.TryParse(strValue, out ret))
				{
					ret = defaultValue;
				}
			}
			return ret;
		}
		
		public bool GetBool(string key, bool defaultValue)
		{
			bool ret;
			string strValue = "";
			FindValue(key, ref strValue);
			// bool.TryParse accepts "True" or "False" in any case, which covers what SetBool
			// writes.
			if (!bool.TryParse(strValue, out ret))
			{
				ret = defaultValue;
			}
			return ret;
		}
		
		public void SetInt(string key, int value)
		{
			SetValue(key, value.ToString());
		}
		
		public void SetUInt(string key, uint value)
		{
			SetValue(key, value.ToString());
		}
		
		public void SetByteHex(string key, byte value)
		{
			// Two lowercase hex digits: 10 becomes "0x0a", read back through GetByte's hex branch.
			SetValue(key, "0x" + value.ToString("x2"));
		}
		
		public void SetUIntHex(string key, uint value)
		{
			// Always eight digits: 255 becomes "0x000000ff".
			SetValue(key, "0x" + value.ToString("x8"));
		}
		
		public void SetBool(string key, bool value)
		{
			SetValue(key, value.ToString());
		}
	}
}
