using System;
using System.Collections.Generic;
using System.Reflection;
using IniFile;
using System.Collections;

namespace IniFileWrapper
{
	/// <summary>
	/// Result of OpenIni. Zero means success, so callers can test against M_OR_SUCCESS alone.
	/// </summary>
	public enum EMOpenResult
	{
		M_OR_SUCCESS = 0,
		M_OR_PARSING_FAILED,	//!< The Ini-File could not be parsed
		M_OR_INI_ALREADY_OPEN	//!< An Ini-File is already open
	}

	/*! This indicates the result of a record operation. This is different from EMOpenResult, because it says if the record was found */
	public enum EMOpResult
	{
		M_RR_SUCCESS = 0,			//!< Success: The record was read/written
		M_RR_SUCCESS_UNEVEN_CHAR_COUNT,	//!< Partial Success: The record was read/written, but some characters were cut off or not overwritten.
		M_RR_VAR_NOT_FOUND,			//!< A readable variable was not found
		M_RR_SECTION_NOT_FOUND,		//!< The selected section was not found
		M_RR_FAIL					//!< Generic error
	}


	/*! This class wraps the CIniFile class for .NET usage. Instead of using its interface directly, you should always use this interface.*/
	public partial class CIniFileWrapper : IDisposable
	{

		/// <summary>
		/// Stays null until OpenIni creates the native file. Every member that dereferences it
		/// checks for null first and throws CIniFileNotCreated instead.
		/// </summary>
		private CIniFile m_pIniFile;	// !< The IniFile parser wrapped in this class
	
		/*! \name Constructor, Finalizer, Open
		@{ */
		/*! Constructor */
		public CIniFileWrapper()
		{
			// With no native file yet, FlushOnClose and FlushAfterWriting throw until OpenIni has
			// been called.
			m_pIniFile = null;
		}

		/*! Finalizer */
		private void Close()
		{
			Dispose();
		}

		/*! Opens an Ini File. Must be called before other operations are done
		\param Filename The (path and) name of the Ini-File to open
		\return Success or error result code
		*/
		public EMOpenResult OpenIni(string Filename)
		{
			return OpenIni(Filename,"");
		} 

		/*!< \brief Used section name
		  * The setter sets the name of the section that will be parsed.
		  * The getter returns the currently active section of the Ini parser
		  */
		public string UsedSectionName
		{
			get	{return GetUsedSectionName();}
			set {SetUsedSectionName(value);}
		}

		//! \brief Used to check whether the ini file contains no sections
		public bool empty()
		{
			// Counts sections only. A file that has sections but no variables is not empty.
			return (NumSections() == 0);
		}
		/*! @} */

		/*! \name General Config Functions
		@{ */
		//! Set whether the Ini File should be written to file when this object is destructed, e.g. written to hard disk. Useful when multiple changes are written.
		public bool FlushOnClose
		{ 
			get  // Returns the current status
			{ 
				// Guards the dereference below. Reading or writing this flag before OpenIni throws
				// instead of touching a null pointer.
				if(m_pIniFile==null)
					throw new CIniFileNotCreated("IniFileWrapper::CIniFileWrapper::FlushOnClose::get"); 
				else
					return m_pIniFile.FlushOnClose;
			} 
			set  // Sets the flush status
			{ 
				if(m_pIniFile==null)
					throw new CIniFileNotCreated("IniFileWrapper::CIniFileWrapper::FlushOnClose::set"); 
				else
					m_pIniFile.FlushOnClose=value;
			} 
		}

		//! Set whether the Ini File should be written to file after each record writing
		public bool FlushAfterWriting
		{ 
			get  // Returns the current flush-after-writing status
			{ 
				// Same guard as FlushOnClose. No flag is stored on the managed side.
				if(m_pIniFile==null)
					throw new CIniFileNotCreated("IniFileWrapper::CIniFileWrapper::FlushAfterWriting::get"); 
				else
					return m_pIniFile.FlushAfterWriting;
			} 
			set  // Sets the flush-after-writing status
			{ 
				if(m_pIniFile==null)
					throw new CIniFileNotCreated("IniFileWrapper::CIniFileWrapper::FlushAfterWriting::set"); 
				else
					m_pIniFile.FlushAfterWriting=value;
			} 
		}
		/*! @} */

		/*! \name Section Functions
		@{ */
		//! Adds a new section with the specified name. 
		/*! \param SectionName The name of the section to be created
		\return Success or fail.
		*/
		public EMOpResult AddNewSection(string SectionName)
		{
			// Delegates to the two-argument overload with false.
			return AddNewSection(SectionName, false);
		}
		/*! @} */


		/*! \brief Converts and object that is tagged with either a IniOutAttribute or a IniInOutAttribute to a string
		*/
		static private string ConvertIni_Out_ObjectToString(object InObj)
		{
			// A null argument is rejected before the culture is switched, so the thread culture
			// stays untouched on this path.
			if(InObj==null)
				throw new ArgumentNullException("InObj");

			// The '.' separator holds for the whole conversion and is restored when the using
			// block exits, also on exceptions. For example, 1.5 becomes "1.5" rather than "1,5"
			// under a comma culture.
			using(DecimalPointEnforcer decimalPointEnforcer = new DecimalPointEnforcer())
			{
				// Every type whose TypeCode is not Object is written with ToString(): primitives,
				// string, decimal, DateTime, and enums through their underlying code. Only
				// TypeCode.Object goes through attribute-driven member reflection.
				if(Type.GetTypeCode(InObj.GetType())!=TypeCode.Object)
				{
					// if it is a simple type, convert it using ToString()
					return InObj.ToString();
				}
				else
				{
					// Specifies the attributes the members will be inspected for
					Type[] AttribTypes=
					{
						typeof(IniOutAttribute),
						typeof(IniInOutAttribute)
					};

					// Remains null unless ConvertObjToString assigns it.
					string TheResultString = null;

					// insert the members into the section string
					ConfigReflection.ConvertObjToString(InObj, AttribTypes, ref TheResultString);

					return TheResultString;
				}
			
			}
		}

		/*! \brief Converts a piece of data stored in a string to an .NET object whose type is known
		*/
		static private object ConvertStringToIni_In_Object(string InStr, Type ObjType)
		{
			// if it is a simple type, parse it directly
			using(DecimalPointEnforcer decimalPointEnforcer = new DecimalPointEnforcer())
			{
				// Same split as for output. Simple types are parsed directly; only TypeCode.Object
				// types are built member by member.
				if(Type.GetTypeCode(ObjType)!=TypeCode.Object)
				{
					return ConfigReflection.ConvertFromString(InStr,ObjType);

				}
				else
				{
					// create an instance of the object
					object TheObject = CreateObjectFromType(ObjType);

					// Specifies the attributes the members will be inspected for
					Type[] AttribTypes=
					{
						typeof(IniInAttribute),
						typeof(IniInOutAttribute)
					};


					// fill the members of the object from the string
					ConfigReflection.ConvertStringToObj(InStr, AttribTypes, TheObject);

					return TheObject;
				}
			
			}
		}

		//! Tries to create an object of the specified type. Throws an exception if this does not succeed
		static private object CreateObjectFromType(Type ObjType)
		{
			try
			{
				return Activator.CreateInstance(ObjType);
			}
			catch(Exception CaughtException) 
			{
				// Any creation failure is rethrown as CManagedConversionException, with the
				// original exception text kept in the message.
				throw new CManagedConversionException("Creation of a default object of type '" + ObjType.ToString() + "' caused an exception.\n\nException:\n" + CaughtException.ToString() );
			}
		}

		/*! Tries to retrieve the generic parameter of a type which implements the System.Collections.Generic.IList<T> 
		 generic interface. The parameter type is returned in the ParamType parameter.
		*/
		static private bool TryGetGenericIListParameter(Type PossibleIListImplementer, out Type ParamType)
		{
			// Only a null argument escapes as an exception. Every other failure is written to
			// debug output and yields false with ParamType null.
			if(PossibleIListImplementer==null)
				throw new ArgumentNullException("PossibleIListImplementer");

			ParamType = null;

			try
			{
				Type[] InterfaceTypes = PossibleIListImplementer.GetInterfaces();

				// if the type implements no interfaces it obviously does not implement the IList<T> interfaces - return false
				if(InterfaceTypes==null || InterfaceTypes.Length == 0)
				{				
					return false;
				}

				// this is how you get the type of a generic interface without specifying the parameters
				Type IListOpenInterface = typeof(IList<int>).GetGenericTypeDefinition(); 

				// now check all interfaces of PossibleIListImplementer
				foreach(Type CurIfaceType in InterfaceTypes)
				{
					try
					{
						// skip all interfaces which are not generic types
						if(!CurIfaceType.IsGenericType)
							continue;

						// if it is a generic type, get the open generic interface definition
						Type CurIfaceOpenIface = CurIfaceType.GetGenericTypeDefinition();

						// skip when interfaces don't match
						if(CurIfaceOpenIface!=IListOpenInterface)
							continue;

						// we found the IList<T> interface - retrieve the parameters of the interface
						Type[] IfaceParams = CurIfaceType.GetGenericArguments();

						// Skips interfaces whose generic arguments are empty.
						if(IfaceParams.Length == 0)
							continue;

						// the first parameter should be the T of IList<T>, the type of the parameters of this list

						// if the parameter is also a generic type parameter, then adding it to the list as a generic parameter instead of an object would be pointless (we could just as well add objects);
						// thus we skip this parameter and continue the foreach-loop
						if(IfaceParams[0].IsGenericParameter)
							continue;

						// The first closed IList<T> found wins. For List<string>, this yields
						// string.
						ParamType = IfaceParams[0];
						return true;

					}
					catch(Exception CaughtException) 
					{
						// just continue the for loop
						System.Diagnostics.Debug.WriteLine("Exception in foreach in TryGetGenericIListParameter():\n" + CaughtException.ToString());
					}
				} // foreach
			} // try
			catch(Exception CaughtException) 
			{
				// Failures from GetInterfaces end up here and fall through to false.
				System.Diagnostics.Debug.WriteLine("'Global' exception in TryGetGenericIListParameter():\n" + CaughtException.ToString());
			}

			return false;

		}

		// Implement IDisposable.
		public void Dispose()
		{
			Dispose(true);
			// This object will be cleaned up by the Dispose method.
			// Therefore, you should call GC.SupressFinalize to
			// take this object off the finalization queue
			// and prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}
		// Dispose(bool disposing) executes in two distinct scenarios.
		// If disposing equals true, the method has been called directly
		// or indirectly by a user's code.
		// If disposing equals false, the method has been called by the
		// runtime from inside the finalizer.
		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				// The explicit Dispose path is the one that releases the native file.
				ReleaseNativeIniFile();
			}
			else
			{
				Close();
			}
		}
		// Use C# destructor syntax for finalization code.
		// This destructor will run only if the Dispose method does not get called.
		~CIniFileWrapper()
		{
			Dispose(false);
		}
	}


}
