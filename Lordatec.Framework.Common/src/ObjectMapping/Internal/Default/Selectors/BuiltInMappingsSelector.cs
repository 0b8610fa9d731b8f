/*
 * Picks a conversion delegate for a pair of runtime types and returns it wrapped in a Selection,
 * or null when no built-in rule fits. Select tests its rules in a fixed order and the first match
 * wins, so a type pair matched by two rules always gets the earlier rule's delegate. Some rules
 * call back into Map.HasConversionTo and Map.ConvertTo: the nullable-target, single-value-to-array
 * and array-to-array rules. Those convert through whatever conversions Map holds. The delegates
 * read MappingOptions.Current each time they run, not when they are selected. The static helpers
 * share only the two readonly type tables.
 */
using System;
using System.ComponentModel;
using Lordatec.Framework.Common.ObjectMapping.Internal.Extensions;

namespace Lordatec.Framework.Common.ObjectMapping.Internal.Default.Selectors;

public partial class BuiltInMappingsSelector : ISelectConvertOperation, ISelectMappingOperation
{

    /// <summary>
    /// Only float and double count as floating here, so decimal takes none of the floating rules
    /// below.
    /// </summary>
    private static readonly System.Type[] FloatingTypes = new[] { typeof(float), typeof(double) };
    /// <summary>
    /// UriMapping tests the entry at index 1 (string), so the order of this table matters.
    /// </summary>
    private static readonly System.Type[] UriTargetTypes = new[] { typeof(System.Uri), typeof(string), typeof(object) };


    /// <summary>
    /// Runs the rules top to bottom and returns on the first match. Moving a block changes which
    /// delegate a type pair receives. The TypeConverter rule is the last fallback before null.
    /// </summary>
    Selection<ConvertOperation> ISelectConvertOperation.Select(System.Type sourceType, System.Type targetType)
    {
        // 2. Tipos immutables y compatibles
        if (IsImmutableAndAssignableType(sourceType, targetType))
        {
            // The value is handed back as is, because the target type can already hold the source
            // instance.
            return new Selection<ConvertOperation>(source => source, ExactTypesUsed.None);
        }

        // 3. Integrales
        if (AreIntegralTypes(sourceType, targetType) || AreFloatingTypes(sourceType, targetType) || IsIntegralToFloatingMapping(sourceType, targetType) || IsIntegralToFloatingMapping(targetType, sourceType))
        {
            // Covers integral to integral, float to double and back, and integral to floating in
            // both directions, because the second IsIntegralToFloatingMapping call swaps the
            // arguments. Convert.ChangeType throws OverflowException when a value does not fit,
            // e.g. 300 to byte. It rounds floating values to the nearest even integer, so 2.5
            // becomes 2 and 3.5 becomes 4.
            return new Selection<ConvertOperation>(source => System.Convert.ChangeType(source, targetType, null), ExactTypesUsed.None);
        }

        // 5. Enum parse - string?
        if (sourceType == typeof(string) && targetType.IsEnum)
        {
            return new Selection<ConvertOperation>(source => ConvertStringToEnum(source, targetType), ExactTypesUsed.None);
        }

        // 7. arrays of immutables to ...
        if (IsArrayOfImmutablesToObjectMapping(sourceType, targetType))
        {
            // Only matches when the target is object; ImmutableMapping hands back the source array
            // itself.
            return new Selection<ConvertOperation>(ImmutableMapping, ExactTypesUsed.None);
        }

        // Uri
        if (IsUriMapping(sourceType, targetType))
        {
            // Either side may be the Uri; the other side is Uri, string or object.
            return new Selection<ConvertOperation>(source => UriMapping(targetType, source), ExactTypesUsed.None);
        }

        // Strings und Zahlen
        var selectStringNumberConversion = SelectStringNumberConversion(sourceType, targetType);
        // Null from the helper means no string, number or bool rule matched, so the search goes
        // on.
        if (selectStringNumberConversion != null)
        {
            return selectStringNumberConversion;
        }

        var selectEnumConversion = SelectEnumConversion(sourceType, targetType);
        if (selectEnumConversion != null)
        {
            return selectEnumConversion;
        }

        if (sourceType.IsNullableType())
        {
            return new Selection<ConvertOperation>(ConvertFromNullable, ExactTypesUsed.None);

        }

        if (targetType.IsNullableType())
        {
            // The source is converted to the underlying type through Map and returned as that
            // boxed value. For example, a string converted to int? ends as a boxed int, which is
            // how a boxed int? looks.
            return new Selection<ConvertOperation>(source => ConvertToNullable(source, targetType), ExactTypesUsed.None);

        }

        // Konvertierung zu Array T
        if (targetType.IsArray && global::Lordatec.Framework.Common.ObjectMapping.Map.HasConversionTo(sourceType, targetType.GetElementType()))
        {
            // Wraps one value in an array: it is converted to the element type through Map and
            // stored as the only element.
            return new Selection<ConvertOperation>(source => ConvertElementToArray(source, targetType), ExactTypesUsed.None);
        }

        // Arrays umwandeln
        if (AreArraysOfMappableTypes(sourceType, targetType))
        {
            // Both sides are arrays and Map can convert their element types, so ConvertArray maps
            // each element.
            return new Selection<ConvertOperation>(source => ConvertArray(source, targetType), ExactTypesUsed.None);
        }



        // ---------------------------------------------------------------------
        // ✅ DateTime <-> string
        // ---------------------------------------------------------------------
        if (sourceType == typeof(System.DateTime))
        {
            if (targetType == typeof(string))
            {
                // The text format comes from DateTimeConversion and the current options.
                return new Selection<ConvertOperation>(o =>
                    DateTimeConversion.ConvertToString((System.DateTime)o, MappingOptions.Current),
                    ExactTypesUsed.SourceAndTarget);
            }

            if (targetType == typeof(long))
            {
                // Ticks count 100-nanosecond intervals and carry no DateTimeKind. Converting back
                // with new DateTime(long) therefore gives DateTimeKind.Unspecified.
                return new Selection<ConvertOperation>(o =>
                    ((System.DateTime)o).Ticks,
                    ExactTypesUsed.SourceAndTarget);
            }
        }

        if (targetType == typeof(System.DateTime))
        {
            if (sourceType == typeof(string))
            {
                return new Selection<ConvertOperation>(o =>
                    DateTimeConversion.ConvertToDateTime((string)o, MappingOptions.Current),
                    ExactTypesUsed.SourceAndTarget);
            }

            if (sourceType == typeof(long))
            {
                // new DateTime(long) throws ArgumentOutOfRangeException for negative ticks or
                // ticks past DateTime.MaxValue.
                return new Selection<ConvertOperation>(o =>
                    new System.DateTime((long)o),
                    ExactTypesUsed.SourceAndTarget);
            }
        }

        // ---------------------------------------------------------------------
        // ✅ TimeSpan <-> string
        // ---------------------------------------------------------------------
        if (sourceType == typeof(System.TimeSpan))
        {
            if (targetType == typeof(string))
            {
                return new Selection<ConvertOperation>(o =>
                    TimeSpanConversion.ConvertToString((System.TimeSpan)o, MappingOptions.Current),
                    ExactTypesUsed.SourceAndTarget);
            }

            if (targetType == typeof(long))
            {
                return new Selection<ConvertOperation>(o =>
                    ((System.TimeSpan)o).Ticks,
                    ExactTypesUsed.SourceAndTarget);
            }
        }

        if (targetType == typeof(System.TimeSpan))
        {
            if (sourceType == typeof(string))
            {
                // When ConvertToTimeSpan yields null, GetValueOrDefault turns it into
                // TimeSpan.Zero rather than a null result.
                return new Selection<ConvertOperation>(o =>
                    TimeSpanConversion.ConvertToTimeSpan((string)o, MappingOptions.Current).GetValueOrDefault(),
                    ExactTypesUsed.SourceAndTarget);
            }

            if (sourceType == typeof(long))
            {
                // Ticks are 100-nanosecond units, e.g. 10,000,000 gives one second.
                return new Selection<ConvertOperation>(o =>
                    new System.TimeSpan((long)o),
                    ExactTypesUsed.SourceAndTarget);
            }
        }

        // ---------------------------------------------------------------------
        // ✅ Guid <-> string
        // ---------------------------------------------------------------------
        if (sourceType == typeof(System.Guid) && targetType == typeof(string))
        {
            // The default Guid format is 32 lowercase hex digits in 8-4-4-4-12 groups separated by
            // hyphens.
            return new Selection<ConvertOperation>(o =>
                ((System.Guid)o).ToString(),
                ExactTypesUsed.SourceAndTarget);
        }

        if (targetType == typeof(System.Guid) && sourceType == typeof(string))
        {
            // Guid.Parse throws FormatException for text that is not a GUID in any accepted
            // format.
            return new Selection<ConvertOperation>(o =>
                System.Guid.Parse((string)o),
                ExactTypesUsed.SourceAndTarget);
        }


        
        // TypeConverter that handles sourcetype&targettype
        if (IsTypeConverterMapping(sourceType, targetType))
        {
            // The converter is looked up once, when the rule is chosen, and captured by the
            // delegate for every later call.
            var converter = TypeDescriptor.GetConverter(sourceType);
            // If ConvertTo yields null, the target type's default from CreateDefault is returned
            // instead.
            return new Selection<ConvertOperation>(source => converter.ConvertTo(source, targetType) ?? targetType.CreateDefault(), ExactTypesUsed.None);
        }




        // Null tells the caller that no built-in rule covers this pair.
        return null;

    }

        /// <summary>
        /// Handles string to and from integral, floating and bool types. Returns null for any other
        /// pair, so decimal and string is not handled here.
        /// </summary>
        private static Selection<ConvertOperation>? SelectStringNumberConversion(System.Type sourceType, System.Type targetType)
    {
            // Strings -> ...
            // --- Integrales ---
            if (sourceType == typeof(string) && targetType.IsIntegralType())
            {
                return SelectStringToIntegralConversion(targetType);
            }

            // --- Integrales -> Strings ...
            if (targetType == typeof(string) && sourceType.IsIntegralType())
            {
                return SelectIntegralToStringConversion(sourceType);
            }



            // --- Float ---
            if (sourceType == typeof(string) && IsFloatingType(targetType))
            {
                return SelectStringToFloatingConversion(targetType);
            }

            // --- Floating -> Strings
            if (targetType == typeof(string) && IsFloatingType(sourceType))
            {
                return SelectFloatingToStringConversion(sourceType);
            }


            // --- Bool ---
            if (sourceType == typeof(bool) && targetType == typeof(string))
            {
                // bool.ToString gives "True" or "False" with a capital first letter.
                return new Selection<ConvertOperation>(source => source.ToString(), ExactTypesUsed.None);
            }
            if (sourceType == typeof(string) && targetType == typeof(bool))
            {
                // Boolean.Parse accepts "true" or "false" in any case with surrounding whitespace;
                // "1" or "yes" throw FormatException.
                return new Selection<ConvertOperation>(source => System.Boolean.Parse((string)source), ExactTypesUsed.None);
            }

            return null;

        }

    /// <summary>
    /// Covers enum to string and enum to or from integral types. String to enum is matched earlier
    /// in Select, so it never reaches here.
    /// </summary>
    private static Selection<ConvertOperation>? SelectEnumConversion(System.Type sourceType, System.Type targetType)
    {
        // Enums
        if (sourceType.IsEnum && targetType == typeof(string))
        {
            return new Selection<ConvertOperation>(ConvertEnumToString, ExactTypesUsed.None);
        }

        // Enum -> underlying
        if (sourceType.IsEnum && IsEnumUnderlyingType(targetType)) 
        {
            return new Selection<ConvertOperation>(source => ConvertEnumToUnderlyingType(source, targetType), ExactTypesUsed.None);
        }

        // underlying -> Enum
        if (targetType.IsEnum && IsEnumUnderlyingType(sourceType))
        {
            return new Selection<ConvertOperation>(source => ConvertUnderlyingTypeToEnum(source, targetType), ExactTypesUsed.None);
        }

        return null;
    }

    /// <summary>
    /// Signed values are widened to long and unsigned ones to ulong before formatting. Widening
    /// keeps the value, so (short)-5 still formats as "-5". A non-integral type gets null.
    /// </summary>
    private static Selection<ConvertOperation>? SelectIntegralToStringConversion(System.Type sourceType)
    {
        if (sourceType == typeof(long))
        {
            return new Selection<ConvertOperation>(source => (((long)source).ToString(MappingOptions.Current)), ExactTypesUsed.None);

        }
        if (sourceType == typeof(int))
        {
            return new Selection<ConvertOperation>(source => (((long)(int)source).ToString(MappingOptions.Current)), ExactTypesUsed.None);
        }
        if (sourceType == typeof(short))
        {
            return new Selection<ConvertOperation>(source => (((long)(short)source).ToString(MappingOptions.Current)), ExactTypesUsed.None);
        }
        if (sourceType == typeof(sbyte))
        {
            return new Selection<ConvertOperation>(source => (((long)(sbyte)source).ToString(MappingOptions.Current)), ExactTypesUsed.None);
        }
        if (sourceType == typeof(ulong))
        {
            return new Selection<ConvertOperation>(source => (((ulong)source).ToString(MappingOptions.Current)), ExactTypesUsed.None);
        }
        if (sourceType == typeof(uint))
        {
            return new Selection<ConvertOperation>(source => (((ulong)(uint)source).ToString(MappingOptions.Current)), ExactTypesUsed.None);
        }
        if (sourceType == typeof(ushort))
        {
            return new Selection<ConvertOperation>(source => (((ulong)(ushort)source).ToString(MappingOptions.Current)), ExactTypesUsed.None);
        }
        if (sourceType == typeof(byte))
        {
            return new Selection<ConvertOperation>(source => (((ulong)(byte)source).ToString(MappingOptions.Current)), ExactTypesUsed.None);
        }
        return null;
    }

    /// <summary>
    /// Each delegate parses with the current options' format provider. Text out of range throws
    /// OverflowException, e.g. "300" to byte. Text that is not a number throws FormatException.
    /// </summary>
    private static Selection<ConvertOperation>? SelectStringToIntegralConversion(System.Type targetType)
    {
        if (targetType == typeof(long))
        {
            return new Selection<ConvertOperation>(source => System.Convert.ToInt64(source, MappingOptions.Current.FormatProvider), ExactTypesUsed.None);

        }
        if (targetType == typeof(int))
        {
            return new Selection<ConvertOperation>(source => System.Convert.ToInt32(source, MappingOptions.Current.FormatProvider), ExactTypesUsed.None);
        }
        if (targetType == typeof(short))
        {
            return new Selection<ConvertOperation>(source => System.Convert.ToInt16(source, MappingOptions.Current.FormatProvider), ExactTypesUsed.None);
        }
        if (targetType == typeof(sbyte))
        {
            return new Selection<ConvertOperation>(source => System.Convert.ToSByte(source, MappingOptions.Current.FormatProvider), ExactTypesUsed.None);
        }
        if (targetType == typeof(ulong))
        {
            return new Selection<ConvertOperation>(source => System.Convert.ToUInt64(source, MappingOptions.Current.FormatProvider), ExactTypesUsed.None);
        }
        if (targetType == typeof(uint))
        {
            return new Selection<ConvertOperation>(source => System.Convert.ToUInt32(source, MappingOptions.Current.FormatProvider), ExactTypesUsed.None);
        }
        if (targetType == typeof(ushort))
        {
            return new Selection<ConvertOperation>(source => System.Convert.ToUInt16(source, MappingOptions.Current.FormatProvider), ExactTypesUsed.None);
        }
        if (targetType == typeof(byte))
        {
            return new Selection<ConvertOperation>(source => System.Convert.ToByte(source, MappingOptions.Current.FormatProvider), ExactTypesUsed.None);
        }
        return null;
    }

    /// <summary>
    /// Null for anything other than double or float.
    /// </summary>
    private static Selection<ConvertOperation>? SelectStringToFloatingConversion(System.Type targetType)
    {
        if (targetType == typeof(double))
        {
            return new Selection<ConvertOperation>(source => System.Convert.ToDouble(source, MappingOptions.Current.FormatProvider), ExactTypesUsed.None);
        }
        if (targetType == typeof(float))
        {
            return new Selection<ConvertOperation>(source => System.Convert.ToSingle(source, MappingOptions.Current.FormatProvider), ExactTypesUsed.None);
        }

        return null;
    }

    private static Selection<ConvertOperation>? SelectFloatingToStringConversion(System.Type sourceType)
    {
        if (sourceType == typeof(double))
        {
            // The current options object is passed to ToString as the format provider.
            return new Selection<ConvertOperation>(source => ((double)source).ToString(MappingOptions.Current), ExactTypesUsed.None);
        }
        if (sourceType == typeof(float))
        {
            // The float is formatted as a float, so it gives its shortest round-trip text.
            // For example, 0.1f formats as 0.1.
            return new Selection<ConvertOperation>(source => ((float)source).ToString(MappingOptions.Current), ExactTypesUsed.None);
        }
        return null;
    }

    /// <summary>
    /// Both sides must be integral; enums are judged by IsIntegralType as it stands.
    /// </summary>
    private static bool AreIntegralTypes(System.Type sourceType, System.Type targetType) => sourceType.IsIntegralType() && targetType.IsIntegralType();

    private static bool IsArrayOfImmutableType(System.Type type) => type.IsArray && type.GetElementType().IsImmutableType();

    /// <summary>
    /// Both types must be arrays, and Map must report a conversion between their element types.
    /// </summary>
    private static bool AreArraysOfMappableTypes(System.Type sourceType, System.Type targetType)
    {
        if (!sourceType.IsArray || !targetType.IsArray)
        {
            return false;
        }

        var sourceElementType = sourceType.GetElementType();
        var targetElementType = targetType.GetElementType();

        return global::Lordatec.Framework.Common.ObjectMapping.Map.HasConversionTo(sourceElementType, targetElementType);
    }
    private static bool IsFloatingType(System.Type type) => FloatingTypes.Contains(type);
    /// <summary>
    /// Asks the source type's TypeDescriptor converter whether it can produce the target. Select
    /// fetches the converter again when this is true.
    /// </summary>
    private static bool IsTypeConverterMapping(System.Type sourceType, System.Type targetType) => TypeDescriptor.GetConverter(sourceType).CanConvertTo(targetType);
    private static bool AreFloatingTypes(System.Type sourceType, System.Type targetType) => IsFloatingType(sourceType) && IsFloatingType(targetType);
    /// <summary>
    /// The source must be immutable, not only assignable. A mutable instance therefore never passes
    /// through the identity rule, even when the target could hold it.
    /// </summary>
    private static bool IsImmutableAndAssignableType(System.Type sourceType, System.Type targetType) => sourceType.IsImmutableType() && targetType.IsAssignableFrom(sourceType);
    private static bool IsIntegralToFloatingMapping(System.Type sourceType, System.Type targetType) => sourceType.IsIntegralType() && IsFloatingType(targetType);
    /// <summary>
    /// Any integral type is accepted, not only the enum's own underlying type;
    /// ConvertUnderlyingTypeToEnum adjusts the width.
    /// </summary>
    private static bool IsEnumUnderlyingType(System.Type type) => type.IsIntegralType();
    /// <summary>
    /// Uri to Uri also matches; UriMapping then builds a new Uri from the text.
    /// </summary>
    private static bool IsUriMapping(System.Type sourceType, System.Type targetType) => (sourceType == typeof(System.Uri) && UriTargetTypes.Contains(targetType)) || (targetType == typeof(System.Uri) && UriTargetTypes.Contains(sourceType));
    private static bool IsArrayOfImmutablesToObjectMapping(System.Type sourceType, System.Type targetType) => targetType == typeof(object) && IsArrayOfImmutableType(sourceType);

    // Conversion

    private static object ConvertEnumToString(object source)
    {
        // Read once, so the formatting and the casing come from the same options object.
        var current = MappingOptions.Current;
        var s = ((System.Enum)source).ToString(current);
        // ToUpper and ToLower use the current culture. For example, a member DarkRed becomes
        // "DARKRED" under Case.Uppercase. Combined flag values keep their ", " separator.
        return current.EnumCase switch
        {
            Case.Uppercase => s.ToUpper(),
            Case.Lowercase => s.ToLower(),
            _ => s
        };
    }

    /// <summary>
    /// A boxed Nullable&lt;T&gt; is the boxed T itself, so the value passes unchanged.
    /// </summary>
    private static object ConvertFromNullable(object source) => source;

    private static object? ConvertToNullable(object source, System.Type targetType)
    {
        // GetUnderlyingType gives the T of Nullable<T>, e.g. int for int?.
        var underlyingType = System.Nullable.GetUnderlyingType(targetType);
        return global::Lordatec.Framework.Common.ObjectMapping.Map.ConvertTo(source, underlyingType);
    }
    private static object ConvertElementToArray(object source, System.Type targetType)
    {
        var elementType = targetType.GetElementType();
        // Length 1, because only the single source value is stored.
        var array = System.Array.CreateInstance(elementType, 1);
        array.SetValue(global::Lordatec.Framework.Common.ObjectMapping.Map.ConvertTo(source, elementType), 0);
        return array;
    }
    private static object ConvertArray(object source, System.Type targetType)
    {
        var sourceArray = (System.Array)source;
        var targetElementType = targetType.GetElementType();
        // The result has the source's length, so an empty source yields an empty array of the
        // target element type.
        var result = System.Array.CreateInstance(targetElementType, sourceArray.Length);

        // Elements are converted one at a time through Map and stored at the same index, so order
        // is preserved. A failing element stops the whole conversion.
        for (int i = 0; i < sourceArray.Length; i++)
        {
            var mapped = global::Lordatec.Framework.Common.ObjectMapping.Map.ConvertTo(sourceArray.GetValue(i), targetElementType);
            result.SetValue(mapped, i);
        }

        return result;
    }
    /// <summary>
    /// ignoreCase lets "darkred" match DarkRed. Numeric text such as "2" also parses, without
    /// checking that 2 is a defined member. An unknown name throws ArgumentException.
    /// </summary>
    private static object ConvertStringToEnum(object source, System.Type targetType) => System.Enum.Parse(targetType, source.ToString()!, ignoreCase: true);
    /// <summary>
    /// Both branches return the same array instance that came in; nothing is copied.
    /// </summary>
    private static object ImmutableMapping(object source)
    {
        if (source.GetType().GetElementType().IsValueType)
        {
            return source;
        }
        // For arrays of reference types, the cast to IEnumerable<object> works through array
        // covariance, e.g. for string[].
        return ((System.Collections.Generic.IEnumerable<object>)source);
    }
    private static object UriMapping(System.Type targetType, object source)
    {
        // Index 1 of UriTargetTypes is string, so string targets get the text of the source.
        if (targetType == UriTargetTypes[1])
        {

            return source.ToString();
        }
        // Uri and object targets get a new Uri parsed from the text. Uri(string) throws
        // UriFormatException for relative or malformed text.
        return new System.Uri(source.ToString());
    }
    /// <summary>
    /// ChangeType converts the enum's numeric value. It throws OverflowException when the value
    /// does not fit the target, e.g. a member worth 300 into byte.
    /// </summary>
    private static object ConvertEnumToUnderlyingType(object source, System.Type targetType) => System.Convert.ChangeType(source, targetType);
    private static object ConvertUnderlyingTypeToEnum(object source, System.Type targetType)
    {
        var underlyingType = System.Enum.GetUnderlyingType(targetType);
        var sourceType = source.GetType();

        // Brings the number to the enum's own underlying type first. For example, ushort 5 for an
        // int-based enum becomes int 5.
        if (underlyingType != sourceType)
        {
            // conversion von z.B. ushort -> int
            source = System.Convert.ChangeType(source, underlyingType);
            // Enum.ToObject does not check that the number is a defined member, so 99 yields an
            // enum value of 99.
            return System.Enum.ToObject(targetType, source);
        }

        return System.Enum.ToObject(targetType, source);
    }
}
