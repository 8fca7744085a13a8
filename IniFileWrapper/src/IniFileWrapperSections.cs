using System.Collections.Generic;
using IniFile;

namespace IniFileWrapper
{
	public partial class CIniFileWrapper
	{
		/*! Opens an Ini File. Must be called before other operations are done. A missing file opens empty and is created when first written.
		\param Filename The (path and) name of the Ini-File to open
		\param SectionName The section that records are read from and written to
		\return Success or error result code
		*/
		public EMOpenResult OpenIni(string Filename, string SectionName)
		{
			if(m_pIniFile!=null)
				return EMOpenResult.M_OR_INI_ALREADY_OPEN;

			CIniFile NewIniFile = new CIniFile(Filename);
			try
			{
				if(!NewIniFile.Load())
					return EMOpenResult.M_OR_PARSING_FAILED;
			}
			catch(CIniFileException CaughtException)
			{
				throw new CNativeIniFileException(CaughtException);
			}
			NewIniFile.UsedSection = SectionName;
			m_pIniFile = NewIniFile;
			return EMOpenResult.M_OR_SUCCESS;
		}

		//! Returns the parser, or throws CIniFileNotCreated naming InFunction before OpenIni
		private CIniFile GetIniFile(string InFunction)
		{
			if(m_pIniFile==null)
				throw new CIniFileNotCreated(InFunction);
			return m_pIniFile;
		}

		private string GetUsedSectionName()
		{
			return GetIniFile("IniFileWrapper::CIniFileWrapper::GetUsedSectionName").UsedSection;
		}

		private void SetUsedSectionName(string SectionName)
		{
			GetIniFile("IniFileWrapper::CIniFileWrapper::SetUsedSectionName").UsedSection = SectionName;
		}

		//! Counts the sections; records before the first section line count as one when there are any
		public int NumSections()
		{
			return GetIniFile("IniFileWrapper::CIniFileWrapper::NumSections").NumSections();
		}

		//! Adds a new section with the specified name.
		/*! \param SectionName The name of the section to be created
		\param bSetAsUsedSection Whether records are then read from and written to the new section
		\return M_RR_FAIL when the section exists, else M_RR_SUCCESS
		*/
		public EMOpResult AddNewSection(string SectionName, bool bSetAsUsedSection)
		{
			CIniFile Parser = GetIniFile("IniFileWrapper::CIniFileWrapper::AddNewSection");
			if(!Parser.AddSection(SectionName))
				return EMOpResult.M_RR_FAIL;
			if(bSetAsUsedSection)
				Parser.UsedSection = SectionName;
			return EMOpResult.M_RR_SUCCESS;
		}

		/*! Finds the values of the records of that name in the used section
		\return M_RR_SUCCESS, M_RR_VAR_NOT_FOUND or M_RR_SECTION_NOT_FOUND
		*/
		private EMOpResult GetRecordValues(string VariableName, string InFunction, out List<string> Values)
		{
			Values = GetIniFile(InFunction).GetValues(VariableName);
			if(Values==null)
				return EMOpResult.M_RR_SECTION_NOT_FOUND;
			return (Values.Count==0) ? EMOpResult.M_RR_VAR_NOT_FOUND : EMOpResult.M_RR_SUCCESS;
		}

		//! Writes the file when FlushOnClose is set and something changed, then drops the parser
		private void ReleaseNativeIniFile()
		{
			CIniFile Parser = m_pIniFile;
			m_pIniFile = null;
			try
			{
				if(Parser!=null)
					Parser.Close();
			}
			catch(CIniFileException CaughtException)
			{
				throw new CNativeIniFileException(CaughtException);
			}
		}
	}
}
