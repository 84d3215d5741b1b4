using System;
using GisIniFile;

namespace GisIniFileExample
{
	/// <summary>
	/// Example.exe FILE SECTION ENTRY [VALUE]: prints the entry's value, or sets it to VALUE
	/// and writes the file back.
	/// </summary>
	public class Example
	{
		public static int Main(string[] args)
		{
			if ((args.Length < 3))
			{
				Console.WriteLine("usage: Example.exe FILE SECTION ENTRY [VALUE]");
				return 2;
			}

			GetPut ini = new GetPut();
			ini.FileName = args[0];
			ini.SectionName = args[1];
			ini.EntryName = args[2];

			if ((args.Length > 3))
			{
				//set the entry and write the file back
				ini.SetValue = args[3];
				if ((ini.PutValue() && ini.Commit()))
				{
					return 0;
				}
				return 1;
			}

			ini.DefaultValue = "(not set)";
			Console.WriteLine(ini.GetValue());
			return 0;
		}
	}
}
