#region Using Directives

using System;
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

#endregion

namespace Lordatec.Framework.Validation
{
    // ReSharper disable once InheritdocConsiderUsage
    /// <summary>
    ///     Validates if a boolean property is true
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    [Immutable]
    public class IsTrueAttribute : ExpectsBoolValueAttribute
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public IsTrueAttribute(string boolPropertyName)
            : base(boolPropertyName, true)
        {
        }
    }
}
