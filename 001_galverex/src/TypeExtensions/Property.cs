/*
 * Typed wrapper over a single property, built either from a lambda such as () => obj.Name or from
 * a PropertyInfo plus an owner. It works like the field wrapper: Factory extracts the PropertyInfo
 * and evaluates the owner once, and the constructor checks type compatibility and the owner rules.
 * It also implements INotifyPropertyChanged by forwarding the owner's notifications. The first
 * subscriber hooks the owner's event, all handlers are kept in a private event, and removing the
 * last handler unhooks it. A notification for this property's name is raised again from the
 * wrapper as a change of "Value".
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace galverex.TypeExtensions
{
  public static class Property
  {
    public static Property<T> FromExpression<T>(Expression<Func<T>> expression)
    {
      return new Property<T>(expression);
    }

    public static Property<T> FromPropertyInfo<T>(object instance, PropertyInfo property)
    {
      return new Property<T>(instance, property);
    }

    public static Property<T> FromPropertyInfo<T>(PropertyInfo property)
    {
      return new Property<T>(null, property);
    }
  }

  public class Property<T>
  : DataMember
  , INotifyPropertyChanged
  {
    public Property(Expression<Func<T>> property)
    : this(Factory(property))
    {
    }

    private Property((object Instance, PropertyInfo Info) x)
    : this(x.Instance, x.Info)
    {
    }

    public Property(object instance, PropertyInfo propertyInfo)
    : base(instance, propertyInfo)
    {
      if (propertyInfo == null)
      {
        throw new ArgumentNullException(nameof(propertyInfo));
      }

      if (!typeof(T).IsAssignableFrom(propertyInfo.PropertyType))
      {
        throw new ArgumentException($"Property of type {propertyInfo.PropertyType} doesn't match declared type {typeof(T)}");
      }

      // Static-ness is judged by the getter if there is one, otherwise by the setter.
      var access = propertyInfo.GetMethod ?? propertyInfo.SetMethod;

      if(instance == null)
      {
        if (!access.IsStatic)
        {
          throw new ArgumentNullException(nameof(instance), "Non static property requires instance");
        }
      }
      else
      {
        if(access.IsStatic)
        {
          throw new ArgumentException("Static property doesn't require instance", nameof(instance));
        }

        if (!propertyInfo.DeclaringType.IsAssignableFrom(instance.GetType()))
        {
          throw new ArgumentException($"Property '{propertyInfo.Name}' does not belong to secified instace '{instance.GetType()}'");
        }
      }
    }

    private static (object Instance, PropertyInfo Info) Factory(Expression<Func<T>> property)
    {
      object instance = null;
      var memberExpression = property.Body is UnaryExpression unaryExp ? (MemberExpression)unaryExp.Operand : (MemberExpression)property.Body;
      if (memberExpression.Expression != null)
      {
        instance = (memberExpression.Expression as LambdaExpression ?? Expression.Lambda(memberExpression.Expression)).Compile().DynamicInvoke();
      }

      var propertyInfo = memberExpression.Member as PropertyInfo ?? 
        throw new Exception($"Failed to extraxt property info from expression {property}");

      // This requires an owner when either accessor is non-static, whereas the constructor looks
      // only at the getter, or the setter if there is no getter.
      if (propertyInfo.GetMethod?.IsStatic == false || propertyInfo.SetMethod?.IsStatic == false)
      {
        if(instance == null)
        {
          throw new Exception("Property owner must not be null");
        }
      }

      return (instance, propertyInfo);
    }

    public PropertyInfo PropertyInfo => (PropertyInfo)GetMemberInfo();

    public new Func<T> Getter => this.Get<T>;
    public new Action<T> Setter => this.Set<T>;
    public new T Value { get { return (T)base.Value; } set { base.Value = value; } }

    private event PropertyChangedEventHandler _propertyChanged;
    public event PropertyChangedEventHandler PropertyChanged
    {
      add
      {
        // If the owner does not implement INotifyPropertyChanged, the handler is dropped and never
        // called. This includes a static property, which has no owner.
        if (Owner is INotifyPropertyChanged p)
        {
          // Hooking only for the first subscriber keeps a single OnPropertyChanged attached to the
          // owner, however many handlers are added.
          if (_propertyChanged == null)
          {
            p.PropertyChanged += OnPropertyChanged;
          }

          _propertyChanged += value;
        }
      }

      remove
      {
        if (Owner is INotifyPropertyChanged p)
        {
          _propertyChanged -= value;
          // Unhooking after the last handler is removed means the owner no longer references this
          // wrapper.
          if (_propertyChanged == null)
          {
            p.PropertyChanged -= OnPropertyChanged;
          }
        }
      }
    }

    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // A notification with a null or empty name, or with another property's name, is not
      // forwarded.
      if (e.PropertyName == Name)
      {
        // The sender is this wrapper and the property name is "Value", so anything bound to Value
        // refreshes.
        _propertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
      }
    }

    public static implicit operator T(Property<T> property)
    {
      return property.Value;
    }
  }
}
