using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Lordatec.Framework
{
  /// <summary>
  /// This helper method can be used to retrieve the property path of a property expression as string.
  /// </summary>
  public static class ExpressionExtension
  {
    /// <summary>
    /// The body of a lambda expression comes as an <see cref="UnaryExpression"/> instead of a <see cref="MemberExpression"/>
    /// in case the accessed member is converted (i.e. a value type boxed to object in "x => (object)x.Bar").
    /// In order to obtain the <see cref="MemberExpression"/> we first need to check if the <paramref name="expression"/> is an <see cref="UnaryExpression"/>
    /// in fact.
    /// </summary>
    public static MemberExpression GetMemberExpression(this Expression expression)
    {
      // Only one conversion layer is unwrapped; a nested conversion such as a double cast fails
      // the second check instead of being unwrapped further.
      Check.ArgumentNotNull(expression, nameof(expression));
      if (!(expression is MemberExpression memberExpression))
      {
        var unaryExpression = expression as UnaryExpression;
        Check.Argument(unaryExpression != null, "The expression is not a UnaryExpression");
        memberExpression = unaryExpression.Operand as MemberExpression;
        Check.Argument(memberExpression != null, "UnaryExpression.Operand is not a MemberExpression");
      }
      return memberExpression;
    }

    /// <summary>Returns the property path of the property expression.</summary>
    /// <returns>The property path.</returns>
    /// <param name="memberExpression">A member expression which describes the last step of the path and which finally contains a <see cref="MemberExpression.Expression" /> which is null.</param>
    public static string GetPropertyPath(this MemberExpression memberExpression)
    {
      Check.ArgumentNotNull(memberExpression, nameof(memberExpression));
      // The path is built from the last member backwards, so each earlier member is prepended; for
      // "x => x.Customer.Address.City" the loop yields "City", then "Customer.Address.City".
      var propertyPath = string.Empty;
      MemberExpression memberExpr;
      while (true)
      {
        var member = memberExpression.Member as PropertyInfo;
        // Every step must be a property; a field anywhere in the chain fails here even if the
        // outer steps are properties.
        Check.Argument(member != null, "The expression is not a property access exception");

        propertyPath = propertyPath == string.Empty ? member.Name : member.Name + "." + propertyPath;

        // The walk stops at the first non-member expression, normally the lambda parameter, so the
        // parameter name never appears in the path.
        memberExpr = memberExpression.Expression as MemberExpression;
        if (memberExpr == null) break;

        memberExpression = memberExpr;
      }

      return propertyPath;
    }

    /// <summary>
    /// Returns the property path expression of the property which is returned by the specified property expression.
    /// </summary>
    /// <returns>
    /// The property path starting with the member of the specified property expression.
    /// </returns>
    /// <param name="propertyExpression">E.g. "Customer.Address".</param>
    public static string GetPropertyPath<TObject, TValue>(this Expression<Func<TObject, TValue>> propertyExpression)
    {
      Check.ArgumentNotNull(propertyExpression, nameof(propertyExpression));
      // A body like "x => (object)x.Id" arrives as a conversion around the member access, so the
      // operand is checked when the body is not a member access directly.
      var propertyAccessExpression = propertyExpression.Body as MemberExpression;
      if (propertyAccessExpression == null)
      {
        var unaryExpression = propertyExpression.Body as UnaryExpression;
        if (unaryExpression != null)
          propertyAccessExpression = unaryExpression.Operand as MemberExpression;
      }

      Check.Argument(propertyAccessExpression != null, "The specified expression has no body or its body is not a MemberExpression");

      return GetPropertyPath(propertyAccessExpression);
    }

    /// <summary>
    /// Returns the property path of the property of the specified object which obtained from a property expression.
    /// </summary>
    /// <param name="propertyExpression">A property expression that (in contrast to Property.Path) starts with the specified object.</param>
    /// <returns>The property path starting with the specified object.</returns>
    public static string GetPropertyPath<TObject, TValue>(this TObject obj, Expression<Func<TObject, TValue>> propertyExpression)
    {
      // The object argument is only used for type inference and may be null; only the expression
      // is read.
      Check.ArgumentNotNull(propertyExpression, nameof(propertyExpression));

      var propertyAccessExpression = propertyExpression.Body as MemberExpression;
      if (propertyAccessExpression == null)
      {
        var unaryExpression = propertyExpression.Body as UnaryExpression;
        if (unaryExpression != null)
          propertyAccessExpression = unaryExpression.Operand as MemberExpression;
      }

      Check.Argument(propertyAccessExpression != null, "The specified expression has no body or its body is not a MemberExpression");

      return GetPropertyPath(propertyAccessExpression);
    }

    /// <summary>
    /// For a closure such as "() =&gt; model.Name" the captured variable is a field on a compiler
    /// closure, so the path walk above will fail on it rather than stop there.
    /// </summary>
    public static string GetPropertyPath<TValue>(this Expression<Func<TValue>> propertyExpression)
    {
      Check.ArgumentNotNull(propertyExpression, "propertyExpression");

      var propertyAccessExpression = propertyExpression.Body as MemberExpression;
      if (propertyAccessExpression == null)
      {
        var unaryExpression = propertyExpression.Body as UnaryExpression;
        if (unaryExpression != null)
          propertyAccessExpression = unaryExpression.Operand as MemberExpression;
      }

      Check.Argument(propertyAccessExpression != null, "The specified expression has no body or its body is not a MemberExpression");

      return GetPropertyPath(propertyAccessExpression);
    }

    /// <summary>Return a <see cref="PropertyInfo"/> object from an expression like {m =&gt; m.property} </summary>
    /// <param name="propertyExpression">The lambda expression.</param>
    public static PropertyInfo GetPropertyInfo<TModel, TProp>(this Expression<Func<TModel, TProp>> propertyExpression)
    {
      return PropertyInfoForExpression(propertyExpression);
    }

    private static PropertyInfo PropertyInfoForExpression(LambdaExpression lambda)
    {
      // A field access passes the member lookup but yields no PropertyInfo, so it fails here with
      // the expression text in the message.
      var propInfo = MemberInfoForExpression(lambda) as PropertyInfo;
      Check.Argument(propInfo != null, "Failed to evaluate the LambdaExpression \"{0}\". Expect a property expression!", lambda.Body);
      return propInfo;
    }

    private static MemberInfo MemberInfoForExpression(LambdaExpression lambda)
    {
      Check.ArgumentNotNull(lambda, nameof(lambda));
      // Bodies that are neither a member access nor a conversion of one throw an
      // InvalidCastException here, not an argument error.
      if (!(lambda.Body is UnaryExpression unaryExpression))
        return ((MemberExpression)lambda.Body).Member;
      // In case the value is thought as a object need unary expression to convert it
      return ((MemberExpression)unaryExpression.Operand).Member;
    }
  }
}
