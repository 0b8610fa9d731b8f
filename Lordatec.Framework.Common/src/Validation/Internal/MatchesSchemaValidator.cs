/*
 * Validates a member value against a data schema. The schema is read from the validation context
 * under the key named by the rule's SchemaProperty. A bad configuration, a missing required value
 * or a failed conversion each return a ValidationError directly. Otherwise the value, converted to
 * IData if needed, goes to the static ValidateDataBySchema delegate, and the member names in any
 * resulting error are prefixed with the validated member's path.
 */
using System;
using System.Collections.Generic;
using Lordatec.Framework.Common.Data;
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.DataSchema;
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.Common.Validation.Internal
{
  public class MatchesSchemaValidator : AbstractRuleValidator<MatchesSchemaAttribute>
  {
    /// <summary>
    /// Can only be set from outside. ValidateDataBySchemaIntern checks it with Check.State at call
    /// time, so it only has to be assigned before the first value reaches schema validation.
    /// </summary>
    public static Func<IData, IDataSchema, ValidationError> ValidateDataBySchema { private get; set; }

    public override ValidationError ValidateRule(
      MatchesSchemaAttribute rule, 
      object toValidate, 
      IDictionary<object, object> context, 
      string memberName)
    {
      if (string.IsNullOrEmpty(rule.SchemaProperty))
        return new ValidationError(rule, new ErrorDescription(typeof(MatchesSchemaValidator).FullName, MarkForNls.Nls["Null or empty schema property name"]), memberName.AsIEnumerable());

      // Unlike the other errors here, this one is created without member names.
      if (!context.TryGetValue(rule.SchemaProperty, out var schemaValue))
        return new ValidationError(rule, new ErrorDescription(typeof(MatchesSchemaValidator).FullName, MarkForNls.Nls["Could not read value of the schema property {0}"], rule.SchemaProperty));

      if (schemaValue is not IDataSchema schema)
        return new ValidationError(rule, new ErrorDescription(typeof(MatchesSchemaValidator).FullName, MarkForNls.Nls["Value returned by the schema property is not a IDataSchema ({0})"], schemaValue?.GetType().FullName ?? "null"), memberName.AsIEnumerable());

      // A null value passes when the schema is not required and never reaches the schema delegate.
      if (toValidate == null)
      {
        if (!schema.IsRequired)
          return null;
        else
          return new ValidationError(rule, new ErrorDescription(typeof(MatchesSchemaValidator).FullName, MarkForNls.Nls["Value is required"]), memberName.AsIEnumerable());
      }

      if (toValidate is not IData data)
      {
        try
        {
          // Any exception from the conversion becomes an error. For a value schema the message
          // names the expected DataType; otherwise it only says the format is wrong.
          data = toValidate.ConvertToData(schema);
        }
        catch (Exception)
        {
          ErrorDescription errorDescription = schema is IDataValueSchema valueSchema
            ? new ErrorDescription(typeof(MatchesSchemaValidator).FullName, MarkForNls.Nls["Value has to be of type '{0}'."], Tr<MatchesSchemaValidator>.Nls[valueSchema.DataType ?? string.Empty])
            : new ErrorDescription(typeof(MatchesSchemaValidator).FullName, MarkForNls.Nls["Wrong format"]);

          return new ValidationError(rule, errorDescription, memberName.AsIEnumerable());
        }
      }

      var schemaValidationError = ValidateDataBySchemaIntern(data, schema);

      if (schemaValidationError != null)
        PrefixMemberNames(schemaValidationError, memberName);

      return schemaValidationError;
    }

    /// <summary>
    /// Virtual so that a subclass can replace the lookup of the static delegate.
    /// </summary>
    protected virtual ValidationError ValidateDataBySchemaIntern(IData data, IDataSchema schema)
    {
      Check.State(ValidateDataBySchema != null, "ValidateDataBySchema != null");
      return ValidateDataBySchema(data, schema);
    }

    private static void PrefixMemberNames(ValidationError error, string memberName)
    {
      if (string.IsNullOrEmpty(memberName))
        return;

      // Rewrites the error's member names in place. Each one is joined onto memberName through
      // DataPath addition and stored back as a single path string.
      for (var i = 0; i < error.MemberNames.Count; i++)
        error.MemberNames[i] = (new DataPath(memberName) + new DataPath(error.MemberNames[i])).PathString;
    }
  }
}
