using System;
using System.Collections.Generic;
using System.IO;

namespace IniFile
{
	/*! Thrown by CIniFile when the Ini-File can't be read or written */
	public class CIniFileException : Exception
	{
		public CIniFileException(string Message, Exception InnerException) : base(Message, InnerException)
		{
		}

		//! Returns the message
		public string ToManagedString()
		{
			return Message;
		}
	}

	/*! Parses an Ini-File into sections of Name=Value records and writes them back. Records before the first section line belong to the section "". Names compare case-insensitively. */
	public class CIniFile
	{
		//! A section with its records in file order; a record name may stand several times
		private class CSection
		{
			public string Name;
			public List<KeyValuePair<string, string>> Records = new List<KeyValuePair<string, string>>();
		}

		private string m_Filename;
		private List<CSection> m_Sections = new List<CSection>();	//!< The section "" comes first
		private bool m_bModified = false;	//!< Something changed since the file was last written

		//! Write the file on Close() when something changed
		public bool FlushOnClose { get; set; } = true;
		//! Write the file after each SetValue()
		public bool FlushAfterWriting { get; set; } = false;
		//! The section that records are read from and written to; it need not exist
		public string UsedSection { get; set; } = "";

		public CIniFile(string Filename)
		{
			m_Filename = Filename;
			m_Sections.Add(new CSection { Name = "" });
		}

		/*! Reads the file; a missing file stays empty.
		\return false when a line is not blank, a comment (;), [Section] or Name=Value
		*/
		public bool Load()
		{
			if(!File.Exists(m_Filename))
				return true;

			string[] Lines;
			try
			{
				Lines = File.ReadAllLines(m_Filename);
			}
			catch(Exception CaughtException) when (CaughtException is IOException || CaughtException is UnauthorizedAccessException)
			{
				throw new CIniFileException("The Ini-File '" + m_Filename + "' could not be read: " + CaughtException.Message, CaughtException);
			}

			CSection Current = m_Sections[0];
			foreach(string RawLine in Lines)
			{
				string Line = RawLine.Trim();
				int EqualsPos = Line.IndexOf('=');
				if(Line.Length == 0 || Line.StartsWith(";"))
					continue;

				if(Line.StartsWith("["))
				{
					if(!Line.EndsWith("]"))
						return false;
					string Name = Line.Substring(1, Line.Length - 2).Trim();
					AddSection(Name);
					Current = FindSection(Name);
				}
				else if(EqualsPos > 0)
					Current.Records.Add(new KeyValuePair<string, string>(Line.Substring(0, EqualsPos).Trim(), Line.Substring(EqualsPos + 1).Trim()));
				else
					return false;
			}
			m_bModified = false;
			return true;
		}

		//! Counts the sections, the section "" only when it has records
		public int NumSections()
		{
			return (m_Sections[0].Records.Count == 0) ? m_Sections.Count - 1 : m_Sections.Count;
		}

		/*! Appends a section.
		\return false when a section of that name exists
		*/
		public bool AddSection(string Name)
		{
			if(FindSection(Name) != null)
				return false;
			m_Sections.Add(new CSection { Name = Name });
			m_bModified = true;
			return true;
		}

		/*! \return The values of the records of that name in the used section, in order; null when that section doesn't exist */
		public List<string> GetValues(string Name)
		{
			CSection Section = FindSection(UsedSection);
			if(Section == null)
				return null;

			List<string> Values = new List<string>();
			foreach(KeyValuePair<string, string> Record in Section.Records)
				if(SameName(Record.Key, Name))
					Values.Add(Record.Value);
			return Values;
		}

		/*! Gives the first record of that name in the used section the value, or appends one. Writes the file when FlushAfterWriting is set.
		\return false when the used section doesn't exist
		*/
		public bool SetValue(string Name, string Value)
		{
			CSection Section = FindSection(UsedSection);
			if(Section == null)
				return false;

			int Index = Section.Records.FindIndex(Record => SameName(Record.Key, Name));
			if(Index < 0)
				Section.Records.Add(new KeyValuePair<string, string>(Name, Value));
			else
				Section.Records[Index] = new KeyValuePair<string, string>(Section.Records[Index].Key, Value);
			m_bModified = true;

			if(FlushAfterWriting)
				Save();
			return true;
		}

		//! Writes the file when FlushOnClose is set and something changed since it was last written
		public void Close()
		{
			if(FlushOnClose && m_bModified)
				Save();
		}

		//! Writes the records of the section "" first, then each section line and its records
		private void Save()
		{
			List<string> Lines = new List<string>();
			foreach(CSection Section in m_Sections)
			{
				if(Section != m_Sections[0])
					Lines.Add("[" + Section.Name + "]");
				foreach(KeyValuePair<string, string> Record in Section.Records)
					Lines.Add(Record.Key + "=" + Record.Value);
			}

			try
			{
				File.WriteAllLines(m_Filename, Lines);
			}
			catch(Exception CaughtException) when (CaughtException is IOException || CaughtException is UnauthorizedAccessException)
			{
				throw new CIniFileException("The Ini-File '" + m_Filename + "' could not be written: " + CaughtException.Message, CaughtException);
			}
			m_bModified = false;
		}

		private CSection FindSection(string Name)
		{
			return m_Sections.Find(Section => SameName(Section.Name, Name));
		}

		private static bool SameName(string Name1, string Name2)
		{
			return string.Equals(Name1, Name2, StringComparison.OrdinalIgnoreCase);
		}
	}
}
