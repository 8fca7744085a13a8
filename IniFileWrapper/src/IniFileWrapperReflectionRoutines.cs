using IniFile;
using System.Collections.Generic;

namespace IniFileWrapper
{
	public partial class CIniFileWrapper
	{
		/*! Reads the first record of that name in the used section
		\param VariableName The name of the record
		\param Value Gets the record's value converted to T; untouched when the record is not found
		\return M_RR_SUCCESS, M_RR_VAR_NOT_FOUND or M_RR_SECTION_NOT_FOUND
		*/
		public EMOpResult ReadRecord<T>(string VariableName, ref T Value)
		{
			List<string> Values;
			EMOpResult Result = GetRecordValues(VariableName, "IniFileWrapper::CIniFileWrapper::ReadRecord", out Values);
			if(Result==EMOpResult.M_RR_SUCCESS)
				Value = (T)ConvertStringToIni_In_Object(Values[0], typeof(T));
			return Result;
		}

		/*! Writes the value, converted to a string, to the first record of that name in the used section, or appends a record
		\param VariableName The name of the record
		\param Value A simple value, or an object whose members are marked with IniOutAttribute or IniInOutAttribute
		\return M_RR_SUCCESS or M_RR_SECTION_NOT_FOUND
		*/
		public EMOpResult WriteRecord(string VariableName, object Value)
		{
			CIniFile Parser = GetIniFile("IniFileWrapper::CIniFileWrapper::WriteRecord");
			string StrValue = ConvertIni_Out_ObjectToString(Value);
			try
			{
				return Parser.SetValue(VariableName, StrValue) ? EMOpResult.M_RR_SUCCESS : EMOpResult.M_RR_SECTION_NOT_FOUND;
			}
			catch(CIniFileException CaughtException)
			{
				throw new CNativeIniFileException(CaughtException);
			}
		}
	}
}
