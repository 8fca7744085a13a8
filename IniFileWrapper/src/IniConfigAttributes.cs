/*
 * Defines the exception raised by the conversion code and the attributes that mark classes,
 * structs, fields and properties for INI config handling. The member attributes form one chain:
 * IniConfigVariableAttribute derives from IniConfigBaseAttribute, and the file variants derive
 * from it in turn.
 */
using System;
namespace IniFileWrapper
{
  /// <summary>
  /// Thrown on errors related to managed object conversions (to or from strings) of this IniFile wrapper class.
  /// </summary>
  /// <remarks>
  /// The contained Message explains an error's reason.
  /// </remarks>

  public class CManagedConversionException : System.Exception
  {
    public CManagedConversionException() : base()
    {
    }

    public CManagedConversionException(string Message) : base(Message)
    {
    }
  }

  /// <summary>
  /// Inherited=false means a class derived from a marked class does not carry this mark.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class|AttributeTargets.Struct, Inherited=false)]
  public class IniConfigClassAttribute : System.Attribute
  {
    private string m_Name;
    private bool m_Ignore = false;

    public IniConfigClassAttribute()
    {
    }

    public bool IgnoreEmpty
    {
      get { return m_Ignore; }
      set { m_Ignore = value; }
    }

    public string Name
    {
      get { return m_Name; }
      set { m_Name = value; }
    }
  }

  /// <summary>
  /// Searches for IniConfigBaseAttribute or this type also match every subclass below it.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field|AttributeTargets.Property)]
  public class IniConfigVariableAttribute : IniConfigBaseAttribute
  {

    public IniConfigVariableAttribute() : base()
    {
    }

  }

  [AttributeUsage(AttributeTargets.Field|AttributeTargets.Property)]
  public class IniConfigFileAuto : IniConfigVariableAttribute
  {
    public IniConfigFileAuto()
    {
    }
  }

  /// <summary>
  /// Has no AttributeUsage of its own. Because AttributeUsage is inherited by default, it is
  /// limited to fields and properties like its base.
  /// </summary>
  public class IniConfigStandardFile : IniConfigFileAuto
	{
		public IniConfigStandardFile()
		{
		}
	}

  /// <summary>
  /// Being a subclass of IniConfigFileAuto, it is also found by searches for IniConfigFileAuto.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field|AttributeTargets.Property)]
  public class IniConfigFileAttribute : IniConfigFileAuto
  {

    public IniConfigFileAttribute() : base()
    {
    }
  }
}
