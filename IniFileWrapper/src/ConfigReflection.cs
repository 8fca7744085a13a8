/*
 * Finds the fields and properties of an object that carry config attributes and converts their
 * values to and from strings. GetConfigMembers walks the object's runtime type and its base types,
 * then wraps each matching member in a ConfigFieldInfo or ConfigPropertyInfo. ConvertObjToString
 * and ConvertStringToObj use that list to write or read "(Name=Value,...)" text through each
 * member's GetStrValue and SetStrValue. ConvertFromString turns one string into a typed value, and
 * conversion failures are raised as CManagedConversionException.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace IniFileWrapper
{
  internal static class ConfigReflection
  {
    /// <summary>
    /// Recurses into the base type first, so base members come before derived ones. The
    /// DeclaringType filter keeps each member only at the level that declares it. For class B : A,
    /// a protected field of A is returned by GetFields on both A and B, but it is added only once,
    /// while visiting A.
    /// </summary>
    internal static void CollectFields(Type ClsType, ICollection<FieldInfo> OutFields)
    {
      if (ClsType.BaseType != null)
        CollectFields(ClsType.BaseType, OutFields);

      FieldInfo[] Fields = ClsType.GetFields(BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
      foreach (FieldInfo Field in Fields)
      {
        if (Field.DeclaringType == ClsType)
          OutFields.Add(Field);
      }
    }

    /// <summary>
    /// Works like CollectFields: properties come base-first, and each is kept only by the type that
    /// declares it.
    /// </summary>
    internal static void CollectProperties(Type ClsType, ICollection<PropertyInfo> OutProperties)
    {
      if (ClsType.BaseType != null)
        CollectProperties(ClsType.BaseType, OutProperties);

      PropertyInfo[] Properties = ClsType.GetProperties(BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
      foreach (PropertyInfo Property in Properties)
      {
        if (Property.DeclaringType == ClsType)
          OutProperties.Add(Property);
      }
    }

    /// <summary>
    /// Because inherit is true and GetCustomAttributes matches subclasses of ConfigType, a field
    /// marked with a derived attribute also matches. Only the first matching attribute is used. The
    /// cast requires ConfigType to derive from IniConfigBaseAttribute.
    /// </summary>
    internal static void AddConfigFields(object Obj, List<FieldInfo> Fields, Type ConfigType, List<ConfigMemberInfoBase> TargetList)
    {
      foreach (FieldInfo Field in Fields)
      {
        object[] Attributes = Attribute.GetCustomAttributes(Field, ConfigType, true);
        if (Attributes != null && Attributes.Length > 0)
        {
          ConfigFieldInfo Info = new ConfigFieldInfo(Obj, Field, (IniConfigBaseAttribute)Attributes[0]);
          TargetList.Add(Info);
        }
      }
    }

    internal static void AddConfigProperties(object Obj, List<PropertyInfo> Properties, Type ConfigType, List<ConfigMemberInfoBase> TargetList)
    {
      foreach (PropertyInfo Property in Properties)
      {
        object[] Attributes = Attribute.GetCustomAttributes(Property, ConfigType, true);
        if (Attributes != null && Attributes.Length > 0)
        {
          ConfigPropertyInfo Info = new ConfigPropertyInfo(Obj, Property, (IniConfigBaseAttribute)Attributes[0]);
          TargetList.Add(Info);
        }
      }
    }

    /// <summary>
    /// The result is grouped by ConfigType in array order, with fields before properties in each
    /// group. A member that matches two of the types appears twice: with both
    /// IniConfigVariableAttribute and IniConfigFileAttribute queried, a field marked
    /// IniConfigFileAttribute is listed once per type.
    /// </summary>
    internal static List<ConfigMemberInfoBase> GetConfigMembers(object Obj, Type[] ConfigTypes)
    {
      List<FieldInfo> Fields = new List<FieldInfo>();
      CollectFields(Obj.GetType(), Fields);
      List<PropertyInfo> Properties = new List<PropertyInfo>();
      CollectProperties(Obj.GetType(), Properties);

      List<ConfigMemberInfoBase> Result = new List<ConfigMemberInfoBase>();
      if (Fields.Count <= 0 && Properties.Count <= 0)
        return Result;

      foreach (Type ConfigType in ConfigTypes)
      {
        AddConfigFields(Obj, Fields, ConfigType, Result);
        AddConfigProperties(Obj, Properties, ConfigType, Result);
      }
      return Result;
    }

    internal static MethodInfo GetParseMethod(Type TargetType)
    {
      MethodInfo Parse = TargetType.GetMethod("Parse", new Type[] { typeof(string) });
      if (Parse == null)
        throw new CManagedConversionException("Parse() method in type '" + TargetType.ToString() + "' not found.\n");
      return Parse;
    }

    internal static object ConvertFromString(string Value, Type TargetType)
    {
      if (TargetType == typeof(string))
        return Value;

      Type ParseType = TargetType;
      // Enum.Parse ignores case and accepts names or numbers. If it fails, the underlying integer
      // type's Parse is tried, so the error below names both types. For example, "abc" for an
      // int-based enum ends in Int32.Parse failing, with the enum type added to the message.
      if (ParseType.IsEnum)
      {
        try
        {
          return Enum.Parse(ParseType, Value, true);
        }
        catch (Exception)
        {
          ParseType = Enum.GetUnderlyingType(TargetType);
        }
      }

      MethodInfo Parse = GetParseMethod(ParseType);
      try
      {
        return Parse.Invoke(null, new object[] { Value });
      }
      catch (Exception Ex)
      {
        string EnumInfo;
        if (ParseType == TargetType)
          EnumInfo = "";
        else
          EnumInfo = " (enum type: " + TargetType.ToString() + ")";

        throw new CManagedConversionException("Failed to convert a string to type '" + ParseType.ToString() + "'" + EnumInfo
          + " by using the type's Parse() method.\nString: " + Value + "\n\nException:\n" + Ex.Message);
      }
    }

    /// <summary>
    /// Writes the members of Obj marked with one of ConfigTypes as "(Name=Value,Name2=Value2)".
    /// </summary>
    internal static void ConvertObjToString(object Obj, Type[] ConfigTypes, ref string Result)
    {
      List<string> Records = new List<string>();
      foreach (ConfigMemberInfoBase Member in GetConfigMembers(Obj, ConfigTypes))
        Records.Add(Member.VariableName + "=" + Member.GetStrValue());
      // With no matching members the result is "()". Members Width=3 and Name=abc give
      // "(Width=3,Name=abc)".
      Result = "(" + string.Join(",", Records) + ")";
    }

    /// <summary>
    /// Sets the members of Obj marked with one of ConfigTypes that "(Name=Value,Name2=Value2)"
    /// names; names that match no member are skipped.
    /// </summary>
    internal static void ConvertStringToObj(string Value, Type[] ConfigTypes, object Obj)
    {
      if (!Value.StartsWith("(") || !Value.EndsWith(")"))
        throw new CManagedConversionException("The string is no object of the form (Name=Value,...).\nString: " + Value);

      List<ConfigMemberInfoBase> Members = GetConfigMembers(Obj, ConfigTypes);
      // The outer parentheses are stripped and empty records are dropped, so "()" and "(,)" set
      // nothing.
      foreach (string Record in Value.Substring(1, Value.Length - 2).Split(',', StringSplitOptions.RemoveEmptyEntries))
      {
        // The split happens at the first '=', so the value part may itself contain '='.
        int EqualsPos = Record.IndexOf('=');
        if (EqualsPos < 0)
          throw new CManagedConversionException("The member '" + Record + "' has no value.\nString: " + Value);

        // Names are trimmed and compared case-insensitively. Every member with that name is set,
        // and a name repeated later in the string overwrites the earlier value.
        foreach (ConfigMemberInfoBase Member in Members)
        {
          if (string.Equals(Member.VariableName, Record.Substring(0, EqualsPos).Trim(), StringComparison.OrdinalIgnoreCase))
            Member.SetStrValue(Record.Substring(EqualsPos + 1).Trim());
        }
      }
    }

    internal static string TypesToString(Type[] ConfigTypes)
    {
      string Result = "";
      foreach (Type ConfigType in ConfigTypes)
        Result += ConfigType.ToString() + ", ";

      // Drops the trailing ", ". An empty array gives "".
      if (Result.Length >= 2)
        Result = Result.Remove(Result.Length - 2);
      return Result;
    }

    /// <summary>
    /// Builds a diagnostic text from the member's name, its type and the runtime type of its source
    /// object, writing "null" for any part that is missing.
    /// </summary>
    internal static string DescribeVariable(ConfigMemberInfoBase Variable)
    {
      if (Variable == null)
        return "(Variable==null)";

      string Result = "ConfigName: '" + Variable.VariableName + "'; type: '";
      Type VarType = Variable.GetTypeOfVariable();
      Result += (VarType != null) ? VarType.ToString() : "null";
      Result += "'; declared in: '";
      object SrcObject = Variable.TheSrcObject;
      Result += (SrcObject != null && SrcObject.GetType() != null) ? SrcObject.GetType().ToString() : "null";
      Result += "'";
      return Result;
    }

    internal static object CreateDefaultObject(ConfigMemberInfoBase Variable)
    {
      try
      {
        // Needs a type that Activator can build without arguments. Any failure is rethrown with
        // the member's description and the full exception text.
        return Activator.CreateInstance(Variable.GetTypeOfVariable());
      }
      catch (Exception Ex)
      {
        throw new CManagedConversionException("Creation of a default object (" + DescribeVariable(Variable)
          + ") caused an exception. Creation is required, because the variable has got a config-attribute.\n\nException:\n" + Ex.ToString());
      }
    }
  }
}
