using System;
using System.Linq.Expressions;

namespace Lordatec.Framework
{
  /// <summary>
  /// A helper class to retrieve property paths of properties of <typeparamref name="T"/>.
  /// </summary>
  public static class Property<T>
  {
    /// <summary>
    /// <see cref="Lordatec.Framework.ExpressionExtension.GetPropertyPath{TObject,TValue}(Expression{Func{TObject,TValue}})"/>
    /// </summary>
    public static string Path<TValue>(Expression<Func<T, TValue>> propertyExpression)
    {
      // Equivalent to calling the extension on the expression; only the generic argument fixes the
      // source type.
      return ExpressionExtension.GetPropertyPath(propertyExpression);
    }
  }
}
