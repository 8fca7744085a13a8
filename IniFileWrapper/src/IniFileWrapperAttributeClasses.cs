using System;

namespace IniFileWrapper
{
    /*! Base class for IniInOutAttribute, IniInAttribute, and IniOutAttribute. Holds the ini file variable name.*/
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public abstract class IniConfigBaseAttribute : Attribute
    {
        /// <summary>
        /// Null means the member's own name is used as the variable name.
        /// </summary>
        private string m_IniVarName;


        /*! \brief Constructor with custom IniFile variable name
         \param IniFileVariableName The variable name that will be used for the value of this property or field in the IniFile. An empty name is treated like no name.
        */        
        public IniConfigBaseAttribute(string IniFileVariableName)
        {
            m_IniVarName = IniFileVariableName;
            // An empty name is normalized to null, so VariableName falls back to the member name.
            // For example, [IniIn("")] on a field Port uses "Port".
            if (m_IniVarName != null && m_IniVarName.Length == 0)
                m_IniVarName = null;
        }

        /*! \brief Parameterless Constructor. Uses the class/field/property name automatically as the variable name in the ini file  
        */
        public IniConfigBaseAttribute()
        {
            // No custom name, so the member name is always used.
            m_IniVarName = null;
        }

        public string IniVarName
        {
            get { return m_IniVarName; }
        }

    }

	/*! Mark a reflection member (property or field) whose object value should be constructed from and written to the INI file as a variable. This is a Read+Write ( In + Out ) attribute.
	*/
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	public class IniInOutAttribute : IniConfigBaseAttribute
	{
       /*! \brief Constructor with custom IniFile variable name
            \param IniFileVariableName The variable name that will be used for the value of this property or field in the IniFile
       */        
	    public IniInOutAttribute(string IniFileVariableName) : base(IniFileVariableName) {}

        /*! \brief Parameterless Constructor. Uses the class/field/property name automatically as the variable name in the ini file  
        */
	    public IniInOutAttribute() {}
    }

	/*! Mark a reflection member (property or field) whose object value should be constructed from the INI file as a variable. This is a Read-Only ( In ) attribute.
	*/
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	public class IniInAttribute : IniConfigBaseAttribute
	{
        /*! \brief Constructor with custom IniFile variable name
        \param IniFileVariableName The variable name that will be used for the value of this property or field in the IniFile
       */        
        public IniInAttribute(string IniFileVariableName) : base(IniFileVariableName) {}

        /*! \brief Parameterless Constructor. Uses the class/field/property name automatically as the variable name in the ini file  
        */
        public IniInAttribute() {}
    }

	/*! Mark a reflection member (property or field) whose object value should be written to the INI file as a variable. This is a Write-Only ( Out ) attribute.
	*/
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	public class IniOutAttribute : IniConfigBaseAttribute
	{
        /*! \brief Constructor with custom IniFile variable name
            \param IniFileVariableName The variable name that will be used for the value of this property or field in the IniFile
       */        
	    public IniOutAttribute(string IniFileVariableName) : base(IniFileVariableName) {}

	   
        /*! \brief Parameterless Constructor. Uses the class/field/property name automatically as the variable name in the ini file  
        */
        public IniOutAttribute(){}	
    }
}
