/*
 * Provides a mutable postal address with value equality, a set of marker and annotation attributes
 * whose only behavior is storing their constructor arguments, and the static Check guard class.
 * Address compares its four string properties ordinally and case-sensitively, and its hash code
 * mixes the same four values so that equal addresses hash alike. Check methods test a condition or
 * an argument and throw a specific exception type when the test fails. Arguments get
 * ArgumentException or its null subtype, object state gets InvalidOperationException, parsing gets
 * FormatException, and disposal gets ObjectDisposedException. Property and Field build their
 * messages through State.
 */
namespace Lordatec.Framework
{
    using System;
    using System.Collections.Generic;
    using JetBrains.Annotations;

    /// <summary>
    /// Value object whose identity is its four string properties. Because they are settable,
    /// changing one on an instance held as a dictionary key or set member changes its hash, so it
    /// may no longer be found there.
    /// </summary>
    public class Address : IAddressProperties, ITypedDataAccess, System.IEquatable<Address>
    {
        /// <summary>
        /// The properties are virtual, and Equals and GetHashCode read through them, so an override
        /// in a subclass takes part in equality and hashing.
        /// </summary>
        public virtual string Country { get; set; }
        public virtual string PostalCode { get; set; }
        public virtual string City { get; set; }
        public virtual string Street { get; set; }
        /// <summary>
        /// The reference test short-circuits. A non-Address yields false. A subclass instance
        /// passes the "as" cast and is compared only by the four fields, with no check that the
        /// runtime types match.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            if (obj is null) { return false; }
            if ((object)this == obj) { return true; }
            var other = obj as Address;
            // This != uses the overloaded operator, which reaches Object.Equals. With a null right
            // side, Object.Equals returns without calling back into Equals, so there is no
            // recursion.
            return other != null && Equals(other);
        }
        /// <summary>
        /// Static string.Equals is ordinal and case-sensitive and treats two nulls as equal. For
        /// example, City "Bern" and "bern" differ, while two addresses with all four properties
        /// null are equal.
        /// </summary>
        public virtual bool Equals(Address other)
        {
            if (other is null) { return false; }
            if ((object)this == other) { return true; }
            return
                string.Equals(this.Country, other.Country) &&
                string.Equals(this.PostalCode, other.PostalCode) &&
                string.Equals(this.City, other.City) &&
                string.Equals(this.Street, other.Street);
        }
        /// <summary>
        /// Mixes the four string hashes by multiplying by 397 and XOR-ing, using 0 for a null
        /// property. Equal fields therefore give equal hashes, as Equals requires. For example, all
        /// four null gives ((0*397^0)*397^0)*397^0 = 0. String hash codes are not guaranteed stable
        /// across processes, so this value should not be stored.
        /// </summary>
        public override int GetHashCode()
        {
            // unchecked lets the multiplications wrap on overflow instead of throwing when the
            // project builds with overflow checking on.
            unchecked
            {
                return
                    (((((this.Country == null ? 0 : this.Country.GetHashCode()) * 397) ^ (this.PostalCode == null ? 0 : this.PostalCode.GetHashCode())) * 397 ^ (this.City == null ? 0 : this.City.GetHashCode())) * 397) ^ (this.Street == null ? 0 : this.Street.GetHashCode());
            }
        }
        /// <summary>
        /// Object.Equals returns true for two nulls and false when only one side is null. Otherwise
        /// it calls the virtual Equals(object), so == and != agree with Equals.
        /// </summary>
        public static bool operator ==(Address left, Address right) { return Object.Equals(left, right); }
        public static bool operator !=(Address left, Address right) { return !Object.Equals(left, right); }
    }
    /// <summary>
    /// Carries no data and marks a property only. Any effect comes from code that looks for the
    /// attribute by reflection.
    /// </summary>
    [System.AttributeUsage(AttributeTargets.Property)]
    public sealed class DoNotValidateAttribute : System.Attribute
    {
    }
    /// <summary>
    /// Marker with no data, allowed on properties only.
    /// </summary>
    [System.AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoreChangesAttribute : System.Attribute
    {
    }
    /// <summary>
    /// Inherited = false, so a subclass of a marked class is not itself marked. AllowMultiple =
    /// false allows at most one per target.
    /// </summary>
    [System.AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class ImmutableAttribute : Attribute
    {
    }
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these guards. Every member is requested for
    /// aggressive inlining. The DoesNotReturnIf and NotNull attributes let nullable flow analysis
    /// treat code after a passing check as having a true condition or a non-null argument.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static class Check
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("condition:false => halt")]
        [ContractAnnotation("message:null => halt")]
        [ContractAnnotation("messageArgs:null => halt")]
        [StringFormatMethod("message")]
        [AssertionMethod]
        public static void Argument([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_TRUE)][System.Diagnostics.CodeAnalysis.DoesNotReturnIf(false)] bool condition, string message, params object[] messageArgs)
        {
            if (!condition) { throw new System.ArgumentException(string.Format(message, messageArgs)); }
        }
        /// <summary>
        /// For a call with exactly one format argument, C# picks this overload over the params one,
        /// so no argument array is allocated.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("condition:false => halt")]
        [ContractAnnotation("message:null => halt")]
        [StringFormatMethod("message")]
        [AssertionMethod]
        public static void Argument([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_TRUE)][System.Diagnostics.CodeAnalysis.DoesNotReturnIf(false)] bool condition, string message, object messageArg)
        {
            if (!condition) { throw new System.ArgumentException(string.Format(message, messageArg)); }
        }
        /// <summary>
        /// Argument(bool, string) also exists, and an interpolated string converts to string in
        /// preference to FormattableString. This overload is therefore reached only with an
        /// explicitly typed FormattableString. On failure, ToString formats the message with the
        /// current culture.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("condition:false => halt")]
        [ContractAnnotation("fmsg:null => halt")]
        [AssertionMethod]
        public static void Argument([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_TRUE)][System.Diagnostics.CodeAnalysis.DoesNotReturnIf(false)] bool condition, System.FormattableString fmsg)
        {
            if (!condition) { throw new System.ArgumentException(fmsg.ToString()); }
        }
        /// <summary>
        /// No string overload shares this name, so an interpolated string passed here binds as
        /// FormattableString. Its text is built only when the condition is false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("condition:false => halt")]
        [ContractAnnotation("fmsg:null => halt")]
        [AssertionMethod]
        public static void ArgumentF([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_TRUE)][System.Diagnostics.CodeAnalysis.DoesNotReturnIf(false)] bool condition, System.FormattableString fmsg)
        {
            if (!condition) { throw new System.ArgumentException(fmsg.ToString()); }
        }
        /// <summary>
        /// The message is used verbatim, with no formatting, so braces in it are harmless.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("condition:false => halt")]
        [ContractAnnotation("message:null => halt")]
        [AssertionMethod]
        public static void Argument([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_TRUE)][System.Diagnostics.CodeAnalysis.DoesNotReturnIf(false)] bool condition, string message)
        {
            if (!condition) { throw new System.ArgumentException(message); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("condition:false => halt")]
        [ContractAnnotation("message:null => halt")]
        [ContractAnnotation("messageArgs:null => halt")]
        [StringFormatMethod("message")]
        [AssertionMethod]
        public static void ArgumentRange([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_TRUE)][System.Diagnostics.CodeAnalysis.DoesNotReturnIf(false)] bool condition, [System.Runtime.CompilerServices.CallerArgumentExpression(nameof(condition))] string message = "", params object[] messageArgs)
        {
            if (!condition) { throw new System.ArgumentOutOfRangeException(string.Format(message, messageArgs)); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("argument:null => halt")]
        [ContractAnnotation("argumentName:null => halt")]
        [AssertionMethod]
        public static void ArgumentNotNull<TArgument>([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_NOT_NULL), NoEnumeration][System.Diagnostics.CodeAnalysis.NotNull] TArgument argument, [System.Runtime.CompilerServices.CallerArgumentExpression(nameof(argument))] string argumentName = "") where TArgument : class
        {
            if (argument is null) { throw new ArgumentNullException(argumentName); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("argument:null => halt")]
        [ContractAnnotation("argumentName:null => halt")]
        [AssertionMethod]
        public static void ArgumentNotNull<TArgument>([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_NOT_NULL), NoEnumeration][System.Diagnostics.CodeAnalysis.NotNull] TArgument argument, string argumentName, string additionalMessage) where TArgument : class
        {
            if (argument is null) { throw new ArgumentNullException(argumentName, additionalMessage); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("argument:null => halt")]
        [ContractAnnotation("argumentName:null => halt")]
        [AssertionMethod]
        public static void ArgumentNotNullOrEmpty([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_NOT_NULL), System.Diagnostics.CodeAnalysis.NotNull] string argument, [System.Runtime.CompilerServices.CallerArgumentExpression(nameof(argument))] string argumentName = "")
        {
            if (String.IsNullOrEmpty(argument)) { throw new ArgumentNullException(argumentName); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("argument:null => halt")]
        [ContractAnnotation("argumentName:null => halt")]
        [AssertionMethod]
        public static void ArgumentNotNullOrEmpty<T>([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_NOT_NULL), NoEnumeration][System.Diagnostics.CodeAnalysis.NotNull] ICollection<T> argument, [System.Runtime.CompilerServices.CallerArgumentExpression(nameof(argument))] string argumentName = "")
        {
            // Null is reported first as ArgumentNullException, with the same argument name.
            ArgumentNotNull(argument, argumentName);
            if (argument.Count <= 0)
            {
                // An empty collection gets the base ArgumentException, with ParamName set.
                throw new ArgumentException("Empty list passed for " + argumentName, argumentName);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("argument:null => halt")]
        [ContractAnnotation("argumentName:null => halt")]
        [AssertionMethod]
        public static void ArgumentNotNullOrWhitespace([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_NOT_NULL), System.Diagnostics.CodeAnalysis.NotNull] string argument, [System.Runtime.CompilerServices.CallerArgumentExpression(nameof(argument))] string argumentName = "")
        {
            // Null, "", and whitespace-only strings such as "  " or "\t" all throw
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(argument)) { throw new ArgumentNullException(argumentName); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("argumentName:null => halt")]
        [AssertionMethod]
        public static void ArgumentNotEmptyGuid([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_NOT_NULL)]Guid guid, string argumentName)
        {
            if (guid == Guid.Empty)
            {
                throw new ArgumentException("Empty Guid passed for " + argumentName, argumentName);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("condition:false => halt")]
        [ContractAnnotation("message:null => halt")]
        [StringFormatMethod("message")]
        [AssertionMethod]
        public static void State([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_TRUE)][System.Diagnostics.CodeAnalysis.DoesNotReturnIf(false)] bool condition, [System.Runtime.CompilerServices.CallerArgumentExpression(nameof(condition))] string message = "")
        {
            if (!condition) { throw new System.InvalidOperationException(message); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("condition:false => halt")]
        [ContractAnnotation("fmsg:null => halt")]
        [StringFormatMethod("message")]
        [AssertionMethod]
        public static void State([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_TRUE)][System.Diagnostics.CodeAnalysis.DoesNotReturnIf(false)] bool condition, System.FormattableString fmsg)
        {
            if (!condition) { throw new System.InvalidOperationException(fmsg.ToString()); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("condition:false => halt")]
        [ContractAnnotation("fmsg:null => halt")]
        [StringFormatMethod("message")]
        [AssertionMethod]
        public static void StateF([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_TRUE)][System.Diagnostics.CodeAnalysis.DoesNotReturnIf(false)] bool condition, System.FormattableString fmsg)
        {
            if (!condition) { throw new System.InvalidOperationException(fmsg.ToString()); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("condition:false => halt")]
        [ContractAnnotation("message:null => halt")]
        [StringFormatMethod("message")]
        [AssertionMethod]
        public static void State([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_TRUE)][System.Diagnostics.CodeAnalysis.DoesNotReturnIf(false)] bool condition, string message, object messageArg)
        {
            if (!condition) { throw new System.InvalidOperationException(string.Format(message, messageArg)); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("condition:false => halt")]
        [ContractAnnotation("message:null => halt")]
        [StringFormatMethod("message")]
        [AssertionMethod]
        public static void State([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_TRUE)][System.Diagnostics.CodeAnalysis.DoesNotReturnIf(false)] bool condition, string message, object messageArg, object messageArg2)
        {
            if (!condition) { throw new System.InvalidOperationException(string.Format(message, messageArg, messageArg2)); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("condition:false => halt")]
        [ContractAnnotation("message:null => halt")]
        [ContractAnnotation("messageArgs:null => halt")]
        [StringFormatMethod("message")]
        [AssertionMethod]
        public static void State([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_TRUE)][System.Diagnostics.CodeAnalysis.DoesNotReturnIf(false)] bool condition, string message, params object[] messageArgs)
        {
            if (!condition) { throw new System.InvalidOperationException(string.Format(message, messageArgs)); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("condition:false => halt")]
        [ContractAnnotation("message:null => halt")]
        [ContractAnnotation("messageArgs:null => halt")]
        [StringFormatMethod("message")]
        [AssertionMethod]
        public static void Format([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_TRUE)][System.Diagnostics.CodeAnalysis.DoesNotReturnIf(false)] bool condition, string message, params object[] messageArgs)
        {
            if (!condition) { throw new System.FormatException(string.Format(message, messageArgs)); }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("value:false => halt")]
        [ContractAnnotation("nameOfFieldOrProperty:null => halt")]
        [AssertionMethod]
        public static void Property([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_TRUE)][System.Diagnostics.CodeAnalysis.DoesNotReturnIf(false)] bool value, string nameOfFieldOrProperty, string? callingMethod = null)
        {
            State(value, "{1} can not be performed when property '{0}' is not true.", nameOfFieldOrProperty, callingMethod ?? "Operation");
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("value:false => halt")]
        [ContractAnnotation("nameOfFieldOrProperty:null => halt")]
        [AssertionMethod]
        public static void Field([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_TRUE)][System.Diagnostics.CodeAnalysis.DoesNotReturnIf(false)] bool value, string nameOfFieldOrProperty, string? callingMethod = null)
        {
            State(value, "{1} can not be performed when field '{0}' is not true.", nameOfFieldOrProperty, callingMethod ?? "Operation");
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("disposed:true => halt")]
        [ContractAnnotation("self:null => halt")]
        [AssertionMethod]
        public static void NotDisposed([AssertionCondition(JetBrains.Annotations.AssertionConditionType.IS_FALSE)][System.Diagnostics.CodeAnalysis.DoesNotReturnIf(true)] bool disposed, object self)
        {
            if (disposed) { throw new System.ObjectDisposedException(self.ToString()); }
        }
    }
    /// <summary>
    /// Inside this namespace, [StringFormatMethod] on Check's methods resolves to this type rather
    /// than an imported one, because members of the enclosing namespace are found before types
    /// brought in by using directives.
    /// </summary>
    [System.AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Delegate)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        public StringFormatMethodAttribute(string formatParameterName) { FormatParameterName = formatParameterName; }
        public string? FormatParameterName { get; private set; }
    }
    /// <summary>
    /// Stores a name. Allowed several times on one property, field or parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = true)]
    public sealed class ValueProviderAttribute : Attribute
    {
        public ValueProviderAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }
    /// <summary>
    /// Marker with no data, allowed on parameters only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
        public InvokerParameterNameAttribute() { }
    }
    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// The parameterless constructor chains to the bool one, so Required defaults to true.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true) { }
        public LocalizationRequiredAttribute(bool required) { Required = required; }
        public bool Required { get; private set; }
    }
    /// <summary>
    /// Marker with no data for classes, structs and interfaces.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute
    {
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        public BaseTypeRequiredAttribute(Type baseType) { BaseType = baseType; }
        public Type BaseType { get; private set; }
    }
    /// <summary>
    /// MeansImplicitUse comes from the imported annotations, since no local type has that name. The
    /// parameterless constructor leaves Comment null.
    /// </summary>
    [MeansImplicitUse(JetBrains.Annotations.ImplicitUseTargetFlags.WithMembers)]
    public sealed class PublicAPIAttribute : Attribute
    {
        public PublicAPIAttribute() { }
        public PublicAPIAttribute(string comment) { Comment = comment; }
        public string? Comment { get; private set; }
    }
    /// <summary>
    /// Marker types with no data. Their targets are limited to parameters, methods and methods
    /// respectively.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InstantHandleAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PureAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SourceTemplateAttribute : Attribute { }
    /// <summary>
    /// Settable named properties with no constructor. Several instances may sit on one method or
    /// parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, AllowMultiple = true)]
    public sealed class MacroAttribute : Attribute
    {
        public string? Expression { get; set; }
        public int Editable { get; set; }
        public string? Target { get; set; }
    }
    /// <summary>
    /// Each of these three types stores one format string given at construction. They are allowed
    /// on assemblies, properties and fields, several times per target.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute
    {
        public AspMvcAreaMasterLocationFormatAttribute(string format) { Format = format; }
        public string Format { get; private set; }
    }
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute
    {
        public AspMvcAreaPartialViewLocationFormatAttribute(string format) { Format = format; }
        public string Format { get; private set; }
    }
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute
    {
        public AspMvcAreaViewLocationFormatAttribute(string format) { Format = format; }
        public string Format { get; private set; }
    }
}
