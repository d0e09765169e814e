/*
 * Binds a field or property to one object so that its value can be read and written through Value.
 * The constructors capture the target instance in getter and setter delegates, and leave a
 * delegate null when the member cannot be read or written. Value then throws
 * InvalidOperationException for that direction. Static members need no instance and leave Owner
 * null.
 */
using System;
using System.CodeDom;
using System.Diagnostics;
using System.Reflection;

namespace galverex.TypeExtensions
{
  [DebuggerDisplay("DataMember: {Name}")]
  public class DataMember : DataMemberInfo
  {
    private readonly Func<object> _getter;
    private readonly Action<object> _setter;

    public DataMember(object instance, FieldInfo field)
    : base(field)
    {
      if (field == null)
      {
        throw new ArgumentNullException(nameof(field));
      }

      if (!field.IsStatic)
      {
        Owner = instance ?? throw new ArgumentNullException(nameof(instance));
      }

      // The instance is captured at construction. For a static field it may be null, which
      // reflection ignores.
      _getter = () => field.GetValue(instance);
      // Readonly fields get no setter, so writing Value on one throws.
      if (!field.IsInitOnly)
      {
        _setter = x => field.SetValue(instance, x);
      }
    }

    public DataMember(object instance, PropertyInfo property)
    : base(property)
    {
      if (property == null)
      {
        throw new ArgumentNullException(nameof(property));
      }

      // An owner is required if either accessor is an instance method.
      if (property.GetMethod?.IsStatic == false || property.SetMethod?.IsStatic == false)
      {
        Owner = instance ?? throw new ArgumentNullException(nameof(instance));
      }

      if (property.CanRead)
      {
        _getter = () => property.GetValue(instance);
      }

      if (property.CanWrite)
      {
        _setter = x => property.SetValue(instance, x);
      }
    }

    public object Owner { get; }

    public object Value
    {
      get
      {
        if (_getter == null)
        {
          throw new InvalidOperationException($"Data mamber {this.Name} is write-only.");
        }

        return _getter();
      }

      set
      {
        if (_setter == null)
        {
          throw new InvalidOperationException($"Data mamber {Name} is read-only.");
        }

        _setter(value);
      }
    }

    public T Get<T>()
    {
      // This is an unboxing cast, so it throws InvalidCastException if the stored value is not
      // exactly a T; for example, Get<long> on an int field throws.
      return (T)this.Value;
    }

    public void Set<T>(T value)
    {
      this.Value = value;
    }
  }
}
