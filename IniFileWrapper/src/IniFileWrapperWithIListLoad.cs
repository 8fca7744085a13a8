using IniFile;
using System;
using System.Collections;
using System.Collections.Generic;

namespace IniFileWrapper
{
	public partial class CIniFileWrapper
	{
		/*! Adds the values of all records of that name in the used section to a list, in order
		\param VariableName The name of the records
		\param Values Gets each value converted to the list's IList<T> element type, or as a string for other lists
		\return M_RR_SUCCESS, M_RR_VAR_NOT_FOUND or M_RR_SECTION_NOT_FOUND
		*/
		public EMOpResult ReadRecords(string VariableName, IList Values)
		{
			List<string> StrValues;
			EMOpResult Result = GetRecordValues(VariableName, "IniFileWrapper::CIniFileWrapper::ReadRecords", out StrValues);
			if(Result==EMOpResult.M_RR_SUCCESS)
			{
				Type ElementType;
				bool bTyped = TryGetGenericIListParameter(Values.GetType(), out ElementType);
				foreach(string StrValue in StrValues)
					Values.Add(bTyped ? ConvertStringToIni_In_Object(StrValue, ElementType) : StrValue);
			}
			return Result;
		}
	}
}
