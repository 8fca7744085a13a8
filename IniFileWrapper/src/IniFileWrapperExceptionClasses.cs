using System;
using IniFile;

namespace IniFileWrapper
{
    /// <summary>
    /// Thrown by wrapper members that need the native file before OpenIni has created it. The
    /// overload taking a function name appends it to the message.
    /// </summary>
    public class CIniFileNotCreated : Exception
    {
        public CIniFileNotCreated(string InFunction)
            :
            base("The IniFile was not created (m_pIniFile==nullptr) yet. You need to call OpenIni() before using the wrapper class!" +
                "\nThe exception occured in: " + InFunction)
        {
        }

        public CIniFileNotCreated()
            :
            base("The IniFile was not created (m_pIniFile==nullptr) yet. You need to call OpenIni() before using the wrapper class!")
        {
        }
    }

	/*! indicates an ExceptionEvent which was triggered by a native code (class or library), ie if CIniFile threw a CIniFileException*/
	public class CNativeIniFileException : Exception
	{
	    public CNativeIniFileException(string ManagedDesc)
            : base(ManagedDesc) 
        {
           
        }

        /// <summary>
        /// The native message is converted into the managed message at construction time. The
        /// native exception itself is not kept by this exception.
        /// </summary>
        public CNativeIniFileException(IniFile.CIniFileException NativeDesc)
            : base(NativeDesc.ToManagedString())
        {
            
        }
    }
}
