/*
 * Describes a field or property by its name, type and read and write access, without binding it to
 * an object. GetMemberInfo returns the reflected member the description was built from.
 */
using System;
using System.CodeDom;
using System.Diagnostics;
using System.Reflection;

namespace galverex.TypeExtensions
{
  [DebuggerDisplay("DataMemberInfo: {Name}")]
  public class DataMemberInfo
  {
    private readonly MemberInfo _memberInfo;

    public DataMemberInfo(FieldInfo field)
    {
      _memberInfo = field ?? throw new ArgumentNullException(nameof(field));
      Name = field.Name;
      Type = field.FieldType;
      // A field can always be read. Only readonly fields report CanWrite as false.
      CanRead = true;
      CanWrite = !field.IsInitOnly;
    }

    public DataMemberInfo(PropertyInfo property)
    {
      _memberInfo = property ?? throw new ArgumentNullException(nameof(property));
      Name = property.Name;
      Type = property.PropertyType;
      CanRead = property.CanRead;
      CanWrite = property.CanWrite;
    }

    public string Name { get; }

    public Type Type { get; }

    public bool CanRead { get; }

    public bool CanWrite { get; }

    public MemberInfo GetMemberInfo()
    {
      return _memberInfo;
    }
  }
}
