/*
 * Typed wrapper over a single field, created either from a lambda such as () => obj.count or from
 * a FieldInfo plus an owner. The lambda path runs through Factory, which extracts the FieldInfo,
 * evaluates the owner expression once, and passes both to the validating constructor. That
 * constructor checks that T can hold the field's type, and that the instance fits the field's
 * static-ness and declaring type. Reads and writes go through DataMember's delegates; Value,
 * Getter, Setter and the implicit conversion add the cast to T.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace galverex.TypeExtensions
{
  public static class Field
  {
    public static Field<T> FromExpression<T>(Expression<Func<T>> expression)
    {
      return new Field<T>(expression);
    }

    public static Field<T> FromFieldInfo<T>(object instance, FieldInfo property)
    {
      return new Field<T>(instance, property);
    }

    public static Field<T> FromFieldInfo<T>(FieldInfo property)
    {
      return new Field<T>(null, property);
    }
  }

  public class Field<T>
  : DataMember
  {
    public Field(Expression<Func<T>> field)
    : this(Factory(field))
    {
    }

    private Field((object Instance, FieldInfo FieldInfo) x)
    : this(x.Instance, x.FieldInfo)
    {
    }

    public Field(object instance, FieldInfo fieldInfo)
    : base(instance, fieldInfo)
    {
      if (fieldInfo == null)
      {
        throw new ArgumentNullException(nameof(fieldInfo));
      }

      // The check runs one way only: Field<object> over an int field passes, while Field<int> over
      // an object field throws.
      if (!typeof(T).IsAssignableFrom(fieldInfo.FieldType))
      {
        throw new ArgumentException($"Field of type {fieldInfo.FieldType} doesn't match declared type {typeof(T)}");
      }

      // For a non-static field with a null instance, the base constructor throws before this check
      // is reached.
      if (instance == null)
      {
        if (!fieldInfo.IsStatic)
        {
          throw new ArgumentNullException(nameof(instance), "Non static field requires instance");
        }
      }
      else
      {
        if (fieldInfo.IsStatic)
        {
          throw new ArgumentException("Static field doesn't require instance", nameof(instance));
        }

        if(!fieldInfo.DeclaringType.IsAssignableFrom(instance.GetType()))
        {
          throw new ArgumentException($"Field '{fieldInfo.Name}' does not belong to secified instace '{instance.GetType()}'");
        }
      }
    }

    private static (object Instance, FieldInfo FieldInfo) Factory(Expression<Func<T>> field)
    {
      object instance = null;
      // A UnaryExpression appears when the lambda converts the field's value, for example boxing
      // an int field when T is object. Its operand is the member access itself.
      var memberExpression = field.Body is UnaryExpression unaryExp ? (MemberExpression)unaryExp.Operand : (MemberExpression)field.Body;
      if (memberExpression.Expression != null)
      {
        // The owner expression is compiled and invoked once, here. The Field stays bound to that
        // object even if the variable named in the lambda later refers to another one.
        instance = (memberExpression.Expression as LambdaExpression ?? Expression.Lambda(memberExpression.Expression)).Compile().DynamicInvoke();
      }

      var fieldInfo = memberExpression.Member as FieldInfo ??
        throw new Exception($"Failed to extraxt field info from expression {field}");

      if (!fieldInfo.IsStatic && instance == null)
      {
        throw new Exception("Field owner must not be null");
      }

      return (instance, fieldInfo);
    }

    public FieldInfo FieldInfo => (FieldInfo)GetMemberInfo();

    /// <summary>
    /// These are method-group delegates bound to this instance.
    /// </summary>
    public new Func<T> Getter => Get<T>;
    public new Action<T> Setter => Set<T>;
    public new T Value { get { return (T)base.Value; } set { base.Value = value; } }

    public static implicit operator T(Field<T> field)
    {
      return field.Value;
    }
  }
}
