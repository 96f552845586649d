// Program.cs: prints a section's lines or a key's value from an INI file, or sets a key and saves the file.
using System;

namespace LOTO6
{
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 2 || args.Length > 4)
			{
				Console.Error.WriteLine("usage: FILE SECTION [KEY [VALUE]]");
				return 1;
			}
			
			IniFile iniFile = new IniFile(args[0]);
			iniFile.SetCurrentSection(args[1]);
			if (args.Length == 2)
			{
				foreach (string line in iniFile.GetSectionLines())
				{
					Console.WriteLine(line);
				}
			}
			else if (args.Length == 3)
			{
				Console.WriteLine(iniFile.GetString(args[2], ""));
			}
			else
			{
				iniFile.SetString(args[2], args[3]);
				iniFile.SaveToFile();
			}
			return 0;
		}
	}
}
