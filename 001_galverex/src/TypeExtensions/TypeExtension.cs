/*
 * Reflection helpers. One group produces C#-style type names through a shared CodeDom C# provider;
 * the other tests assignability and also accepts open generic targets such as IEnumerable<>.
 */
using System;
using System.CodeDom;
using System.Linq;
using System.ComponentModel;
using System.CodeDom.Compiler;

namespace galverex.TypeExtensions
{
  [EditorBrowsable(EditorBrowsableState.Never)]
  public static class TypeExtension
  {
    private static readonly CodeDomProvider _provider = CodeDomProvider.CreateProvider("CSharp");

    public static string GetPrettyName(this Type type)
    {
      // The namespace prefix is removed from the full name before formatting. Replace removes
      // every occurrence of that prefix in the name, not only the leading one.
      var codeTypeRef = new CodeTypeReference(type.FullName.Replace(type.Namespace + ".", String.Empty));
      // A single provider serves all callers, so each call on it is serialized with a lock.
      lock (_provider)
      {
        return _provider.GetTypeOutput(codeTypeRef);
      }
    }

    public static string GetPrettyFullName(this Type type)
    {
      var codeTypeRef = new CodeTypeReference(type.FullName);
      lock (_provider)
      {
        return _provider.GetTypeOutput(codeTypeRef);
      }
    }


    public static bool IsAssignableTo(this Type givenType, Type targetType)
    {
      if (givenType == null)
      {
        throw new ArgumentNullException(nameof(givenType));
      }

      if (targetType == null)
      {
        throw new ArgumentNullException(nameof(targetType));
      }

      // Closed and non-generic targets use the ordinary reflection test.
      if (!targetType.IsGenericTypeDefinition)
      {
        return targetType.IsAssignableFrom(givenType);
      }

      return givenType.IsAssignableToGenericType(targetType);
    }


    /// <summary>
    /// Walks the type and its base classes looking for a closed form of the definition, then checks
    /// every implemented interface. For example, List&lt;int&gt; against IList&lt;&gt; fails along
    /// the base chain but matches through IList&lt;int&gt;.
    /// </summary>
    private static bool IsAssignableToGenericType(this Type givenType, Type openGenericType)
    {
      var t = givenType ?? throw new ArgumentNullException(nameof(givenType));
      do
      {
        if (t.IsGenericType && t.GetGenericTypeDefinition() == openGenericType)
        {
          return true;
        }

        t = t.BaseType;
      } while (t != null);

      return givenType.GetInterfaces().Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == openGenericType);
    }
  }
}
