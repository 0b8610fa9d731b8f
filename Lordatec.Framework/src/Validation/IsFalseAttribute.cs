#region Using Directives

using System;
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

#endregion

namespace Lordatec.Framework.Validation
{
    // ReSharper disable once InheritdocConsiderUsage
    /// <summary>
    ///     Validates if a class has a boolean property with a given value
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    [Immutable]
    public class IsFalseAttribute : ExpectsBoolValueAttribute
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public IsFalseAttribute(string boolPropertyName)
            : base(boolPropertyName, false)
        {
        }
    }
}
