using IniFile;

namespace IniFileWrapper
{
	/*! Internal utility routines for property checking, value converting, member hunting etc.*/
	public abstract class IniFileReflectionUtils
	{
	    
	}
}
