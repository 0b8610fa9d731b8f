#region Using Directives

using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using JetBrains.Annotations;

#endregion

namespace Lordatec.Framework.Validation
{
    // ReSharper disable once InheritdocConsiderUsage
    /// <summary>
    /// Validates a string against a schema
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class MatchesSchemaAttribute : Attribute, IValidationRule
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MatchesSchemaAttribute(string schemaProperty)
        {
            Check.ArgumentNotNullOrEmpty(schemaProperty);

            SchemaProperty = schemaProperty;
        }

        /// <summary>
        /// Name of the schema property to get the schema from
        /// </summary>
        public string SchemaProperty { get; }
    }
}
