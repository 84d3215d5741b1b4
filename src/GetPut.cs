using System;
using System.IO;
using System.Collections;
using Microsoft.VisualBasic;
	
namespace GisIniFile
{
	/// <summary>
	/// Works on one settings file at a time. Set FileName, SectionName and EntryName first, then
	/// call a method. Results of the last call can be checked through IsLastOpOk.
	/// </summary>
	public class GetPut
	{
		//////////////////////////////////////////////////////////////
		//declarations
		private eErrorMode m_ErrorMode;
		private string m_FileName;
		private string m_SectionName;
		private string m_EntryName;
		private string m_DefaultValue;
		private string m_SetValue;
	 
		//Affects both read and write
		private bool m_DataLoaded;
		private System.Collections.SortedList m_Values;
		private System.Collections.SortedList m_Sections;

		//Affects read only
		private char m_PairSplitter;
		StreamReader sr;

		private bool m_LastOpIsOk;

		//Error mode
		public enum eErrorMode
		{
			CheckAll = 0,
			NoCheck = 1,
		}

		public GetPut()
		{
			m_ErrorMode = eErrorMode.NoCheck;
			m_FileName = "";
			m_SectionName = "";
			m_EntryName = "";
			m_DefaultValue = "";
			m_SetValue = "";
			m_DataLoaded = false;
			m_Values = null;
			m_Sections = null;
			m_PairSplitter = '\0';
			sr = null;
			m_LastOpIsOk = false;
		}

		//////////////////////////////////////////////////////////////
		//Properties
		public string FileName
		{
			set
			{
				// Setting a different name clears both caches, so the next read reloads from disk.
				// Setting the same name keeps unsaved changes.
				string vfilename = (value).Trim();

				if ( (vfilename != m_FileName) )
				{
					//this is a new file
					m_DataLoaded = false;
					m_Values = null;
					m_Values = new System.Collections.SortedList(512);
					m_Sections = null;
					m_Sections = new System.Collections.SortedList(512);
				}

				m_FileName = vfilename;
			}
		}

		public string SectionName
		{	
			set
			{
				m_SectionName = (value).Trim();
			}
		}

		public string EntryName
		{
			set
			{
				m_EntryName = (value).Trim();
			}
		}
	
		public string DefaultValue
		{
			set
			{
				m_DefaultValue = value;
			}
		}

		public char PairSplitter
		{
			set
			{
				m_PairSplitter = value;
			}
		}

		public eErrorMode ErrorMode
		{
			set
			{
				m_ErrorMode = value;
			}
		}

		public string SetValue
		{
			set
			{
				m_SetValue = value;
			}
		}

		public Hashtable GetSection
		{
			get
			{
				return GetPPSsection();
			}
		}

		public bool IsLastOpOk
		{
			get
			{
				return m_LastOpIsOk;
			}
		}

		//////////////////////////////////////////////////////////////
		// Public methods
		//////////////////////////////////////////////////////////////

		//Get value from our memory collection, read from file if necessary
		public string GetValue()
		{
			try
			{
				return GetPPSvalue();
			}
			catch (Exception e)
			{
				Interaction.MsgBox (e.Message, MsgBoxStyle.Critical, "GisIniFile - GetValue");
				return "";
			}
		}

		//Set or add value to our memory collection
		public bool PutValue()
		{
			try
			{
				return SetPPSvalue();
			}
			catch (Exception e)
			{
				Interaction.MsgBox (e.Message, MsgBoxStyle.Critical, "GisIniFile - SetValue");
				return false;
			}
		}

		//Remove a section from our memory collection
		public bool DeleteSection()
		{
			try
			{
				return UnsetSection();
			}
			catch (Exception e)
			{
				Interaction.MsgBox (e.Message, MsgBoxStyle.Critical, "GisIniFile - DeleteSection");
				return false;
			}
		}

		//Remove an entry from our memory collection
		public bool DeleteEntry()
		{
			try
			{
				return UnsetEntry();
			}
			catch (Exception e)
			{
				Interaction.MsgBox (e.Message, MsgBoxStyle.Critical, "GisIniFile - DeleteEntry");
				return false;
			}
		}

		//Commit any updates back to disk and clean our memory collections
		public bool Commit()
		{
			try
			{
				bool vret = WritePPSfile();
	    
				m_LastOpIsOk = vret;
	    
				// All state is reset, including the caches. A new FileName must be set before the
				// next get or put, or m_Values will be null.
				m_FileName = "";
				m_DefaultValue = "";
				m_SetValue = "";
	    
				m_DataLoaded = false;
				m_Values = null;
				m_Sections = null;
				m_PairSplitter = '\0';
	    
				return vret;
			}
			catch (Exception e)
			{
				Interaction.MsgBox (e.Message, MsgBoxStyle.Critical, "GisIniFile - Commit");
				return false;
			}
		}

		//////////////////////////////////////////////////////////////
		// Private methods
		//////////////////////////////////////////////////////////////
		private Hashtable GetPPSsection()
		{
			try
			{
				return GetOneSection();
			}
			catch (Exception e)
			{
				Interaction.MsgBox (e.Message, MsgBoxStyle.Critical, "GisIniFile - GetPPSsection");
				return null;
			}
		}
      
		private string GetPPSvalue()
		{
			try
			{
				// Reads the file lazily on first access. If the file is missing in NoCheck mode,
				// m_DataLoaded stays false and the file is scanned again on every call.
				if ((! m_DataLoaded))
				{
					ReadPPSfile();
					//A failed read is reported, even though the lookup itself went well
					bool vreadok = m_LastOpIsOk;
					string vret = GetOneValue();
					m_LastOpIsOk = (m_LastOpIsOk && vreadok);
					return vret;
				}
				else
				{
					if ((m_DataLoaded == true))
					{
						return GetOneValue();
					}
					else
					{
						return "";
					}
				}
			}
			catch (Exception e)
			{
				Interaction.MsgBox (e.Message, MsgBoxStyle.Critical, "GisIniFile - GetPPSvalue");
				// This marker value can only appear if the read or lookup throws outside their own
				// catch blocks.
				return "$inierr";
			}
		}

		private bool SetPPSvalue()
		{
			try
			{
				// Setting a value also loads the file first. That way, on Commit, untouched
				// entries are written back alongside the change.
				if ((! m_DataLoaded))
				{
					ReadPPSfile();
					//A failed read is reported; Commit will not write over that file
					bool vreadok = m_LastOpIsOk;
					m_LastOpIsOk = (SetOneValue(m_SetValue) && vreadok);
					return m_LastOpIsOk;
				}
				else
				{
					if ((m_DataLoaded == true))
					{
						return SetOneValue(m_SetValue);
					}
					else
					{
						return false;
					}
				}
			}
			catch (Exception e)
			{
				Interaction.MsgBox (e.Message, MsgBoxStyle.Critical, "GisIniFile - SetPPSvalue");
				return false;
			}
		}

		private void ReadPPSfile()
		{
			string line = "";
			string vkey = "";
			string vsection = "";
			string[] vitem = new string[6];

			//Collecting all values from this file into the instance collection
			//Loop until EOF
			try
			{
				if ((! File.Exists(m_FileName)))
				{
					if (m_ErrorMode == eErrorMode.CheckAll)
					{
						// CheckAll turns a missing file into an exception. The local catch below
						// shows it in a message box and sets IsLastOpOk to false.
						throw (new System.IO.IOException());
					}
					else
					{
						m_DataLoaded = false;
						m_LastOpIsOk = true;
						return;
					}
				}
				sr = new StreamReader (m_FileName);
		
				//Loop until no more data
				while ((true))
				{
					line = sr.ReadLine();
					if ((line == null))
					{
						break;
					}
					if ((line.Length > 0))
					{
						string vfirst = line.Substring(0, 1);
						if (vfirst == "#")
						{
							//comment
							if (line.Length > 1 && line.Substring(1, 1) == "[")
							{
								//special handling for sections commented out
								vsection = line.Substring(2).Replace("]","");

							}
							continue;
						}
						else if (vfirst == "[")
						{
							vsection = line.Substring(1).Replace("]","");
							continue;
						}
						else if (vfirst == " ")
						{
							//blank
							continue;
						}
						else if (vfirst == ";")
						{
							//alt comment
							continue;
						}
						else
						{
							int ipos = line.IndexOf("=");
							// A line with no '=', or one starting with '=', is dropped. Leading
							// spaces are never trimmed, but a line whose first character is a
							// space is skipped as blank earlier on.
							if ((ipos > 0))
							{
								vitem[0] = line.Substring(0, ipos);
								// Entries are keyed as section + "*" + entry name. Example: "Db"
								// and "Host" give "Db*Host". WritePPSfile splits the key on '*' to
								// rebuild the file, so a section name containing '*' would be
								// written back wrongly.
								vkey = vsection + "*" + vitem[0];
								if ((line.Length == ipos))
								{
									//empty entry, just a keyword without =
									m_Values.Add(vkey, null);
								}
								else
								{
									vitem[1] = line.Substring((ipos + 1));
									// SortedList.Add throws on a duplicate key. A second "Host="
									// line in the same section lands in the catch, which stops the
									// read and leaves m_DataLoaded false, so Commit keeps the file.
									m_Values.Add(vkey, vitem[1]);
								}
							}
						continue;
						}
					}
				}
		
				sr.Close();
				m_DataLoaded = true;
				m_LastOpIsOk = true;
				return;
			}
			catch (Exception e)
			{
				//Close the file, so that it is not held open after a failed read
				if ((sr != null))
				{
					sr.Close();
				}
				Interaction.MsgBox (e.Message, MsgBoxStyle.Critical, "GisIniFile - ReadPPSfile");
				Interaction.MsgBox (("File: " + m_FileName + "\r\nLine: " + line + "\r\nSection: " + vsection + "\r\nKey: " + vkey), MsgBoxStyle.Critical, "GisIniFile - ReadPPSfile");
				m_LastOpIsOk = false;
				return;
			}
		}

		private void ReadPPSfile_OneSection(string p_Section)
		{
			string line = "";
			string vcurrsection = null;
			string[] vItems;
			System.Collections.Hashtable tmpHash = null;

			//Collecting all values, one Section from this file
			//Loop until EOF
			try
			{
				if ((! File.Exists(m_FileName)))
				{
					if (m_ErrorMode == eErrorMode.CheckAll)
					{
						throw (new System.IO.IOException());
					}
					else
					{
						m_DataLoaded = false;
						return;
					}
				}
				sr = new StreamReader (m_FileName);
				//Loop until no more data
				while ((true))
				{
					line = sr.ReadLine();
					if ((line == null))
					{
						break;
					}
					if ((line.Length > 0))
					{
						string vfirst = line.Substring(0,1);
						if (vfirst == "[")
						{
							vcurrsection = line.Substring(1).Replace("]","");
							// Section names are compared exactly. The name in the file is
							// untrimmed, while SectionName is trimmed on set.
							if ((vcurrsection == p_Section))
							{
								//Only work on the requested Section
								tmpHash = new Hashtable (512);
							}
							else
							{
								//Otherwise, just ignore this
								vcurrsection = null;
							}
							continue;
						}
						else if (vfirst == " ")
						{
							//blank
							continue;
						}
						else if ((vfirst == "#") || (vfirst == ";") || (line.IndexOf("=") < 0))
						{
							//comment, or a line without a value
							continue;
						}
						if ((vcurrsection != null))
						{
							// Takes the text after the first '=' and splits it on PairSplitter.
							// For "x=a,b" with ',' the table gets key "a" and value "b". If the
							// splitter is missing, the index lookup throws and the whole
							// section read fails.
							vItems = line.Split('=')[1].Split(m_PairSplitter);
							tmpHash.Add(vItems[0], vItems[1]);
						}
					}
				}
		
				// The table is added only if a section header was seen, so a missing section
				// leaves m_Sections unchanged. A section header repeated later in the file starts
				// a new table and drops the earlier entries.
				if ((tmpHash != null))
				{
					m_Sections.Add(p_Section, tmpHash);
				}
				sr.Close();
				m_LastOpIsOk = true;
				return;
			}
			catch (Exception e)
			{
				//Close the file, so that it is not held open after a failed read
				if ((sr != null))
				{
					sr.Close();
				}
				Interaction.MsgBox (e.Message, MsgBoxStyle.Critical, "GisIniFile - ReadPPSfile_OneSection");
				Interaction.MsgBox (("File: " + m_FileName + "\r\nLine: " + line + "\r\nSection: " + vcurrsection + "\r\n"), MsgBoxStyle.Critical, "GisIniFile - ReadPPSfile_OneSection");
				m_LastOpIsOk = false;
				return;
			}
		}

		private string GetOneValue()
		{
			//Searches for and get the value of an entry and strip comments off end
			string s = m_SectionName + "*" + m_EntryName;
			string vvalue = "";
			try
			{
				m_LastOpIsOk = true;
				//if I dont find the value, return the default value
				if (m_Values.ContainsKey(s))
				{
					vvalue = System.Convert.ToString(m_Values[s]);
					// An entry with an empty or null value falls back to DefaultValue, the same as
					// a missing entry.
					if (vvalue.Length == 0)
					{
						// TrimEnd with an empty array removes trailing whitespace. Trailing
						// comments are not stripped.
						return m_DefaultValue.TrimEnd(new char[]{});
					}
					return vvalue.TrimEnd(new char[]{});
				}
				else
				{
					return m_DefaultValue.TrimEnd(new char[]{});
				}
			}
			catch (Exception e)
			{
				//unexpected errors
				Interaction.MsgBox (e.Message, MsgBoxStyle.Critical, "GisIniFile - GetOneValue");
				Interaction.MsgBox (("File: " + m_FileName + "\r\nKey: " + s + "\r\nVal: " + vvalue + "\r\nSection: " + m_SectionName + "\r\n"), MsgBoxStyle.Critical, "GisIniFile - GetOneValue");
				m_LastOpIsOk = false;
				return "?val";
			}
		}

		private bool SetOneValue(string p_value)
		{
			//Sets the value of an entry and write back to memory
			try
			{
				//Note: Will write both Section name and Entry name, but without breaking lines
				string s = m_SectionName + "*" + m_EntryName;
				m_LastOpIsOk = false;
				if ((! m_Values.ContainsKey(s)))
				{
					m_Values.Add(s, p_value);
				}
				else
				{
					m_Values[s] = p_value;
				}
				m_LastOpIsOk = true;
				return true;
			}
			catch (Exception e)
			{
				//unexpected errors (section not found etc.)
				Interaction.MsgBox (e.Message, MsgBoxStyle.Critical, "GisIniFile - SetOneValue");
				m_LastOpIsOk = false;
				return false;
			}
		}

		private Hashtable GetOneSection()
		{
			//Generate a Hashtable containing all values in the one specified Section
			try
			{
				m_LastOpIsOk = true;
				// m_Sections is null until FileName is set and again after Commit. In that state
				// ReadPPSfile_OneSection's Add throws and is caught inside it, so this method
				// returns null.
				if ((m_Sections == null))
				{
					ReadPPSfile_OneSection(m_SectionName);
				}
				else if ((! m_Sections.Contains(m_SectionName)))
				{
					//Check if this Section have been parsed already, get it from memory
					ReadPPSfile_OneSection(m_SectionName);
				}
				if ((m_Sections.Contains(m_SectionName)))
				{
					return (Hashtable) m_Sections[m_SectionName];
				}
				return null;
			}
			catch (Exception e)
			{
				//unexpected errors (section not found etc.)
				Interaction.MsgBox (e.Message, MsgBoxStyle.Critical, "GisIniFile - GetOneSection");
				m_LastOpIsOk = false;
				return null;
			}
		}

		private bool UnsetSection()
		{
			//Removes a Section
			try
			{
				//Load the file first, so that Commit writes the other sections back
				bool vreadok = true;
				if ((! m_DataLoaded))
				{
					ReadPPSfile();
					vreadok = m_LastOpIsOk;
				}
				if ((m_Sections.Contains(m_SectionName)))
				{
					m_Sections.Remove(m_SectionName);
				}
				//Remove the entries of this Section, so that Commit does not write them
				for (int i = m_Values.Count - 1; i >= 0; i--)
				{
					if ((m_Values.GetKey(i).ToString().StartsWith(m_SectionName + "*")))
					{
						m_Values.RemoveAt(i);
					}
				}
				m_LastOpIsOk = vreadok;
				return vreadok;
			}
			catch (Exception e)
			{
				//unexpected errors (section not found etc.)
				Interaction.MsgBox (e.Message, MsgBoxStyle.Critical, "GisIniFile - UnsetSection: " + m_SectionName);
				m_LastOpIsOk = false;
				return false;
			}
		}

		private bool UnsetEntry()
		{
			//Removes an entry
			string s = m_SectionName + "*" + m_EntryName;
			try
			{
				//Load the file first, so that Commit writes the other entries back
				bool vreadok = true;
				if ((! m_DataLoaded))
				{
					ReadPPSfile();
					vreadok = m_LastOpIsOk;
				}
				if ((m_Values.ContainsKey(s)))
				{
					m_Values.Remove(s);
				}
				m_LastOpIsOk = vreadok;
				return vreadok;
			}
			catch (Exception e)
			{
				//unexpected errors
				Interaction.MsgBox (e.Message, MsgBoxStyle.Critical, "GisIniFile - GetOneValue");
				Interaction.MsgBox (("File: " + m_FileName + "\r\nKey: " + s + "\r\n\r\nSection: " + m_SectionName + "\r\n"), MsgBoxStyle.Critical, "GisIniFile - UnsetEntry");
				m_LastOpIsOk = false;
				return false;
			}
		}
      
		private bool WritePPSfile()
		{
			//Writing memory collection to file
			string line = "";
			string[] vkeys;
			string vlastsection = "?nosection?";
			
			try
			{
				//A file that is there but was not read whole is not written over
				if ((! m_DataLoaded && File.Exists(m_FileName)))
				{
					return false;
				}
				System.Collections.IDictionaryEnumerator ide = m_Values.GetEnumerator();
				// The file is rewritten from m_Values alone. Comments, ";" lines and blank lines
				// from the original are not kept. Because SortedList enumerates in key order, the
				// entries of each section stay together under a single header.
				StreamWriter sw = new StreamWriter (m_FileName);
				sw.AutoFlush = true;
	      
				while (ide.MoveNext()){
					vkeys = ide.Key.ToString().Split('*');
					if (vkeys[0] != vlastsection)
					{
						vlastsection = vkeys[0];
						line = "[" + vlastsection + "]";
						sw.WriteLine(line);
					}
					//recreate Keyword=Value
					sw.WriteLine(vkeys[1] + "=" + ide.Value.ToString());
				}
	      
				sw.Close();
				return true;
			}
			catch (Exception e)
			{
				Interaction.MsgBox (e.Message, MsgBoxStyle.Critical, "GisIniFile - WritePPSfile");
				Interaction.MsgBox (("File: " + m_FileName + "\r\nLine: " + line + "\r\nSection: " + vlastsection + "\r\n"), MsgBoxStyle.Critical, "GisIniFile - WritePPSfile");
				m_LastOpIsOk = false;
				return false;
			}
		}
	}
}
