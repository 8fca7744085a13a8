using System;

namespace IniFileWrapper
{
    /*! COnfigMemberInfo classes: These classes are little 'wrappers' around FieldInfo/PropertyInfo, for easy conversion from and to string types 
     * and getting/setting the variable name to be used internmally in the class (rather than the externally to the user, possibly different 
     * variable names given as a parameter to the custom attributes)  */
    abstract class ConfigMemberInfoBase
    {
        // Those hold the actual reflection member information
        private System.Reflection.MemberInfo m_MemberInfo;
        /// <summary>
        /// Decides both the variable name and the direction, either input or output, for this
        /// member.
        /// </summary>
        private IniConfigBaseAttribute m_IniAttrib;		

        // object whose member variable is read from/written to string
        private object m_Object;

        /*! \brief Retrieves the variable name from the custom IniAttribute or, if that has none, from the member info. */
        public string VariableName
        {
            // A custom attribute name takes precedence. Otherwise the field or property name is
            // the INI variable name.
            get
            {
                // returns the custom ini file variable name, if present. Otherwise, 
                if (m_IniAttrib.IniVarName != null)
                    return m_IniAttrib.IniVarName;
                else
                    // return the member info's member name as a fallback 
                    return m_MemberInfo.Name;
            }
        }

        /*! \brief The source object (class implementing the property, e.g.) */
        public object TheSrcObject
        {
            get
            {
                return m_Object;
            }
        }

        /*! \brief Convenience routine for GetTypeOfVariable() */
        public TypeCode GetTypeCodeOfVariable()
        {
            return Type.GetTypeCode(GetTypeOfVariable());
        }

        /*! \brief Gets the object's value as a string  */
        public string GetStrValue()
        {         
            // Uses the current thread culture in ToString(). Numbers get '.' only while the caller
            // holds a DecimalPointEnforcer.
            // now retrieve the variable and convert it to a string
            object TheObject = GetObjValue();
            
            // return the object or null
            if(TheObject!=null)
                return TheObject.ToString();
            else
                return null;
        }

        /*! \brief Sets the value of this property or field by a string retrieved from the INI file. The string needs to be parsed back to an object.*/
        public virtual void SetStrValue(string StrValue)
        {
            // Convert result string into object using the custom conversion routine
            object ResultObject = null;

            // if the read string IS null (shouldnt happen, but who knows), assign null to the object
            if (StrValue == null)
            {
                // A null string is passed through as null rather than parsed.
                SetObjValue(null);
            }
            else
            {
                // else, try to parse the result string and to create an object of the appropriate type
                try
                {
                    // Parsing uses the declared member type, not the type of any current value.
                    ResultObject = ConfigReflection.ConvertFromString(StrValue, GetTypeOfVariable());

                }
                catch (Exception CaughtException)
                {
                    // On parse failure SetObjValue is never reached, so the member keeps its
                    // previous value.
                    throw new CManagedConversionException("An exception was thrown while a string was converted to a value.\n" + 
                                        "MemberName: " + this.TheMemberInfo.Name + "\n" +
                                        "MemberType: " + GetTypeOfVariable().ToString() + "\n" +
                                        "\nCaught exception:\n\n" + CaughtException.ToString()); 
                }
                SetObjValue(ResultObject);
            }
        }

        abstract public Type GetTypeOfVariable();

        // there are no uniform Get and a uniform Set methods for both classes;
        // to fix this, we create abstract methods here and implement them in the children.
        // This is trying to create the same interface (methods) as FieldInfo and PropertyInfo in our own wrapper classes Config[Property|Field]Info 
        /*! \brief Gets the value of a property or field */
        abstract public object GetObjValue();
        /*! \brief Sets the value of a property or field */
        abstract public void SetObjValue(object Value);

        /// <summary>
        /// MInfo must match the subclass, FieldInfo for ConfigFieldInfo and PropertyInfo for
        /// ConfigPropertyInfo, because their accessors cast it back.
        /// </summary>
        protected ConfigMemberInfoBase(object Obj, System.Reflection.MemberInfo MInfo, IniConfigBaseAttribute IniAttrib)
        {
            m_MemberInfo = MInfo;
            m_IniAttrib = IniAttrib;
            m_Object = Obj;
        }

        protected System.Reflection.MemberInfo TheMemberInfo
        {
            get
            {
                return m_MemberInfo;
            }
        }


        /*! \brief Checks whether the member was marked with an INI-Input attribute */
        protected bool MemberMarkedForInput()
        {
            // IniInOut counts for both directions, and subclasses of each attribute are accepted
            // too. IniOut alone never marks a member for input.
            return (TheAttribute.GetType() == typeof(IniInOutAttribute) || TheAttribute.GetType().IsSubclassOf( typeof(IniInOutAttribute)  ) ||
                    TheAttribute.GetType() == typeof(IniInAttribute) || TheAttribute.GetType().IsSubclassOf(typeof(IniInAttribute) )  );
        }

        /*! \brief Checks whether the member was marked with an INI-Output attribute */
        protected bool MemberMarkedForOutput()
        {
            // Mirror of the input check. IniIn alone never marks a member for output.
            return (TheAttribute.GetType() == typeof(IniInOutAttribute) || TheAttribute.GetType().IsSubclassOf(typeof(IniInOutAttribute)) ||
                    TheAttribute.GetType() == typeof(IniOutAttribute) || TheAttribute.GetType().IsSubclassOf(typeof(IniOutAttribute)));
        }


        private IniConfigBaseAttribute TheAttribute
        {
            get { return m_IniAttrib; }
        }
    }

    class ConfigFieldInfo : ConfigMemberInfoBase
    {
        public ConfigFieldInfo(object Obj, System.Reflection.FieldInfo FInfo, IniConfigBaseAttribute IniAttrib)
            : base(Obj, FInfo, IniAttrib)
        {

        }
        /*! \brief the following routines are tiny wrapper routines around FieldInfo/PropertyInfo, mostly to allow an easy type identification or to 
         * simlpify the conversion from and to string, which are required for serializing non-ini-compatible types. */
        public override Type GetTypeOfVariable()
        {
            return TheFieldInfo.FieldType;
        }

        /*! \brief Gets the member's value as a CLR object. As only reflection routines are used, the exact type is not known. A property or field holding a non-ini-writeable
         * type can be serialized into INI variables by using the IniOutAttribute on the member. Then, ToString() must be defined for that type, and the member will be written to
         * INI by standard syntax, but using the string obtained by ToString() as its value.  */
        override public object GetObjValue()
        {
            
            // this try block catches exceptions while the value is retrieved and rethrows a slightly different exception containing internal information

            try
            {
                // Reflection failures, such as a source object of the wrong type, are rewrapped
                // below with field name and type.
                return TheFieldInfo.GetValue(TheSrcObject);               
            }
            catch (Exception CaughtException)
            {
                throw new CManagedConversionException("An exception was thrown while the value of a field was retrieved.\n" +
                                        "FieldName: " + TheFieldInfo.Name + "\n" +
                                        "FieldType: " + TheFieldInfo.FieldType.ToString() + "\n" +
                                        "\nCaught exception:\n\n" + CaughtException.ToString());
            }

        }

        override public void SetObjValue(object Value)
        {
            // this try block catches all exceptions that may occur during the serialization process and throws a friendlier exceplion containing information which object should not have been serialized.
            try
            {
                // Value must be assignable to the field type, otherwise reflection throws and this
                // is rewrapped.
                TheFieldInfo.SetValue(TheSrcObject, Value);
            }
            catch (Exception CaughtException)
            {
                throw new CManagedConversionException("An exception was thrown while the value of a field was set.\n" +
                                        "FieldName: " + TheFieldInfo.Name + "\n" +
                                        "FieldType: " + TheFieldInfo.FieldType.ToString() + "\n" +
                                        "\nCaught exception:\n\n" + CaughtException.ToString());

            }

        }

        private System.Reflection.FieldInfo TheFieldInfo
        {
            get
            {
                // Cast is valid because the constructor only accepts a FieldInfo.
                return (System.Reflection.FieldInfo)TheMemberInfo;
            }
        }
    }

    class ConfigPropertyInfo : ConfigMemberInfoBase
    {
        public ConfigPropertyInfo(object Obj, System.Reflection.PropertyInfo PInfo, IniConfigBaseAttribute IniAttrib)
            : base(Obj, PInfo, IniAttrib)
        {

        }

        /*! \brief the following routines are tiny wrapper routines around FieldInfo/PropertyInfo, mostly to allow an easy type identification or to 
         * simlpify the conversion from and to string, which are required for serializing non-ini-compatible types. */
        override public Type GetTypeOfVariable()
        {
            return ThePropertyInfo.PropertyType;
        }

        /*! \brief Gets the member's value as a CLR object. As only reflection routines are used, the exact type is not known. A property or field holding a non-ini-writeable
         * type can be serialized into INI variables by using the IniOutAttribute on the member. Then, ToString() must be defined for that type, and the member will be written to
         * INI by standard syntax, but using the string obtained by ToString() as its value.  */
        override public object GetObjValue()
        {
            // This works different than with a FieldInfo object: Properties must be passed an additional empty parameter list

            try
            {
                // The null index argument means only non-indexed properties work here.
                return ThePropertyInfo.GetValue(TheSrcObject, null);
            }
            catch (Exception CaughtException)
            {
                throw new CManagedConversionException("An exception was thrown while the value of a property was retrieved.\n" +
                                        "PropertyName: " + ThePropertyInfo.Name + "\n" +
                                        "PropertyType: " + ThePropertyInfo.PropertyType.ToString() + "\n" +
                                        "\nCaught exception:\n\n" + CaughtException.ToString());
            }
        }

        override public void SetObjValue(object Value)
        {

            // this try block catches all exceptions that may occur during the serialization process and throws a friendlier exceplion containing information which object should not have been serialized.

            try
            {
                // Needs a setter. Without one, reflection throws and the exception is rewrapped
                // below.
                ThePropertyInfo.SetValue(TheSrcObject, Value, null);
            }
            catch (Exception CaughtException)
            {
                throw new CManagedConversionException("An exception was thrown while the value of a property was set.\n" +
                                        "PropertyName: " + ThePropertyInfo.Name + "\n" +
                                        "PropertyType: " + ThePropertyInfo.PropertyType.ToString() + "\n" +
                                        "\nCaught exception:\n\n" + CaughtException.ToString());
            }

        }

        private System.Reflection.PropertyInfo ThePropertyInfo
        {
            get
            {
                // Cast is valid because the constructor only accepts a PropertyInfo.
                return (System.Reflection.PropertyInfo)TheMemberInfo;
            }
        }
    }
}
