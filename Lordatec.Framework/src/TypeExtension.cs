/*
 * Reflection helpers that classify types (immutable, nullable, integral, collection and dictionary
 * shapes), walk base types and interfaces, build type and assembly names, and create instances.
 * Answers about immutability and nullable forms are computed once per type and kept in two
 * lock-guarded caches shared across threads. The collection checks come in two families: one
 * accepts only ICollection<T> or IList<T> and rejects KeyValuePair elements, and private finders
 * return the first matching IList<>, ICollection<>, IEnumerable<> or IDictionary<,> interface.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace Lordatec.Framework
{
    public static class TypeExtension
    {
        public static bool IsImmutableType( this Type type )
        {
            // Because the result is cached per type, the rules in IsImmutableTypeIntern run once
            // for each type.
            return ImmutabilityCache.GetOrCreate( type, IsImmutableTypeIntern );
        }

        private static bool IsImmutableTypeIntern( Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );

            // Every value type counts, including structs with settable fields. So do string, Uri,
            // Version, any array, Type and Delegate subclasses, and any type for which
            // Attribute.IsDefined finds ImmutableAttribute, which also searches base classes.
            return type.IsValueType ||
                   type == typeof( string ) ||
                   type == typeof( Uri ) ||
                   type == typeof( Version ) ||
                   type.IsArray ||
                   typeof( Type ).IsAssignableFrom( type ) ||
                   typeof( Delegate ).IsAssignableFrom( type ) ||
                   Attribute.IsDefined( type, typeof( ImmutableAttribute ) );
        }

        public static Type EnsureNullableType( this Type type )
        {
            // The result is cached per type. int maps to int?, while reference types and types
            // that are already Nullable<T> map to themselves.
            return NullableTypesCache.GetOrCreate( type, MakeNullableTypeIntern );
        }

        private static Type MakeNullableTypeIntern( Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );

            if( !type.IsValueType || IsNullableType( type ) )
                return type;

            return typeof( Nullable<> ).MakeGenericType( type );
        }

        public static bool IsNullableType( this Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );
            if( !type.IsValueType )
                return false;

            // Reference types return false before this lookup. int? gives true and int gives
            // false, because only Nullable<T> has an underlying type.
            return Nullable.GetUnderlyingType( type ) != null;
        }

        public static bool IsReferenceOrNullableType( this Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );

            return !type.IsValueType || IsNullableType( type );
        }

        public static IEnumerable<Type> GetBaseTypes( this Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );
            // Since this is an iterator, the argument check runs only when enumeration starts. For
            // a class deriving from Exception the sequence is Exception then object, for object it
            // is empty, and the type itself is never included.
            while( type.BaseType != null )
            {
                yield return type.BaseType;
                type = type.BaseType;
            }
        }

        public static bool IsEqualsImplemented( this Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );

            // Only public instance methods declared on the type itself count. An inherited
            // override is ignored, but any overload named Equals, such as Equals(T) from
            // IEquatable<T>, counts.
            return type.GetMethods( BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly ).Any( m => m.Name == "Equals" );
        }

        public static IEnumerable<Type> GetBaseTypesAndInterfaces( this Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );

            return type.GetBaseTypes()
                .Concat( type.GetInterfacesIncludingMe() );
        }

        public static string GetFullNameWithAssembly( this Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );

            // Appends the assembly's full display name with version, culture and key token, while
            // GetFullNameWithAssemblyName keeps only the simple assembly name.
            return $"{type.FullName}, {type.Assembly.FullName}";
        }

        public static Version GetAssemblyVersion( this Assembly assembly )
        {
            Check.ArgumentNotNull( assembly, nameof( assembly ) );
            Check.ArgumentNotNull( assembly.FullName, nameof( assembly.FullName ) );

            return new AssemblyName( assembly.FullName ).Version;
        }

        public static string GetFullNameWithAssemblyName( this Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );

            return $"{type.FullName}, {GetFullNameWithoutVersion( type.Assembly )}";
        }

        public static string GetFullNameWithoutVersion( this Assembly assembly )
        {
            Check.ArgumentNotNull( assembly, nameof( assembly ) );
            Check.ArgumentNotNull( assembly.FullName, nameof( assembly.FullName ) );

            // Parses the display name and keeps only the simple name, dropping version, culture
            // and public key token.
            return new AssemblyName( assembly.FullName ).Name;
        }

        public static object GetDefaultValue( this Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );

            // Value types other than Nullable<T> get a boxed zero-initialized instance, such as 0
            // for int. Nullable<T> and reference types get null.
            if( type.IsValueType && Nullable.GetUnderlyingType( type ) == null )
                return Activator.CreateInstance( type );

            return null;
        }

        public static PropertyInfo GetPropertyIgnoreHidden( this Type type, string propertyName, BindingFlags bindingFlags )
        {
            Check.ArgumentNotNull( type, nameof( type ) );
            Check.ArgumentNotNullOrEmpty( propertyName, nameof( propertyName ) );

            // DeclaredOnly is forced so each level is searched alone, from the type up through its
            // bases, and the first hit wins. A property hidden with new in a derived class is
            // therefore returned in place of the base one, without the ambiguity a combined lookup
            // can raise.
            bindingFlags |= BindingFlags.DeclaredOnly;
            return new[] { type }.Concat( type.GetBaseTypes() )
                .Select( t => t.GetProperty( propertyName, bindingFlags ) )
                .FirstOrDefault( propertyInfo => propertyInfo != null );
        }

        public static PropertyInfo GetInterfaceProperty( this Type type, string propertyName )
        {
            Check.ArgumentNotNull( type, nameof( type ) );
            Check.ArgumentNotNullOrEmpty( propertyName, nameof( propertyName ) );

            return type.GetInterfacesIncludingMe()
                .Select( i => i.GetProperty( propertyName ) )
                .SingleOrDefault( pi => pi != null );
        }

        public static IEnumerable<Type> GetInterfacesIncludingMe( this Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );

            // Type.GetInterfaces does not include an interface itself, so it is added in front
            // when the type is an interface.
            return type.IsInterface ? new[] { type }.Concat( type.GetInterfaces() ) : type.GetInterfaces();
        }

        public static IEnumerable<PropertyInfo> GetInterfaceProperties( this Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );

            // A property declared on several interfaces appears once for each of them, and for a
            // class its own properties are not included.
            return ( type.IsInterface ? new[] { type } : new Type[ 0 ] ).Concat( type.GetInterfaces() )
                .SelectMany( i => i.GetProperties() );
        }

        public static bool IsGenericCollectionInterface( this Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );

            // True only for the ICollection<T> or IList<T> interfaces themselves, not for classes
            // implementing them. Element types whose name starts with KeyValuePair are rejected,
            // which excludes a dictionary's ICollection<KeyValuePair<,>>. The arity check comes
            // first, so the later calls only see generic types with one argument.
            return type.IsInterface &&
                   type.GetGenericArguments().Length == 1 &&
                   !type.GetFirstGenericArgument().Name.StartsWith( "KeyValuePair" ) &&
                   ( type.GetGenericTypeDefinition() == typeof( ICollection<> ) ||
                     type.GetGenericTypeDefinition() == typeof( IList<> ) );
        }

        public static bool ProvidesGenericCollectionInterface( this Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );

            // List<int> passes through its IList<int>, while Dictionary<string,int> fails because
            // its only ICollection<> is over KeyValuePair.
            return IsGenericCollectionInterface( type ) || type.GetInterfaces().Any( i => IsGenericCollectionInterface( i ) );
        }

        public static Type GetGenericCollectionInnerType( this Type collectionType )
        {
            Check.ArgumentNotNull( collectionType, nameof( collectionType ) );

            // Returns null when nothing matches. GetInterfaces has no defined order, so a type
            // with collections of two element types may give either one.
            return collectionType.GetInterfaces().Concat( collectionType.AsIEnumerable() ).Where( i => IsGenericCollectionInterface( i ) )
                .Select( i => i.GetFirstGenericArgument() )
                .FirstOrDefault();
        }

        public static object CreateDefault( this Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );

            return type.IsValueType ? Activator.CreateInstance( type ) : null;
        }

        public static object Create( this Type type, object parameterMapping )
        {
            // Takes the first public constructor whose parameter count equals the number of
            // mapping properties and whose parameter names all match a property, case-sensitively.
            // For new { name = "x", size = 3 }, a (string name, int size) constructor matches in
            // either order. Values are passed unconverted, so a type mismatch makes Invoke throw.
            // Constructor order is not defined.
            var argumentInfos = parameterMapping.GetType().GetProperties();
            foreach( var constructorInfo in type.GetConstructors() )
            {
                var parameters = constructorInfo.GetParameters();
                if( parameters.Length != argumentInfos.Length )
                    continue;

                var parameterValues = new object[ parameters.Length ];
                var success = true;
                for( var index = 0; index < parameters.Length; index++ )
                {
                    var constructorParameter = parameters[ index ];
                    Check.ArgumentNotNull( constructorParameter.Name, nameof( constructorParameter.Name ) );
                    var propertyInfo = parameterMapping.GetType().GetProperty( constructorParameter.Name );
                    if( propertyInfo == null )
                    {
                        success = false;
                        break;
                    }

                    parameterValues[ index ] = propertyInfo.GetValue( parameterMapping, null );
                }

                if( success )
                    return constructorInfo.Invoke( parameterValues );
            }

            throw new ArgumentException( "No suitable constructor found" );
        }

        public static Type GetFirstGenericArgument( this Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );
            Check.ArgumentF( type.IsGenericType, $"{type.Name} is not a generic type" );

            return type.GetGenericArguments()[ 0 ];
        }

        public static bool IsDefaultConstructable( this Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );

            // Looks only for a public parameterless constructor, so a struct without a declared
            // one returns false.
            return type.GetConstructor( Type.EmptyTypes ) != null;
        }

        public static string GetDisplayNameOfField( this Type type, string fieldName )
        {
            Check.ArgumentNotNull( type, nameof( type ) );
            Check.ArgumentNotNull( fieldName, nameof( fieldName ) );

            var fieldInfo = type.GetField( fieldName );
            if( fieldInfo == null )
                return fieldName;

            var displayAttribute = (DisplayAttribute[])fieldInfo.GetCustomAttributes( typeof( DisplayAttribute ), false );
            if( displayAttribute.Length == 0 )
                return fieldName;

            // The Name of the attribute is returned as stored, without translation.
            return displayAttribute[ 0 ].Name;
        }

        public static bool IsIntegralType( this Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );

            // Only the eight built-in integer types count. char, bool, enums and nullable forms
            // such as int? return false.
            return IntegralTypes.Contains( type );
        }

        public static string GetFullNameWithoutPrefix( this Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );

            // The longer prefix is removed first, because removing the shorter one it begins with
            // would leave the rest of the longer prefix behind. Replace removes the text anywhere
            // in FullName, including inside generic arguments, and a null FullName stays null.
            return type.FullName?.Replace( "Lordatec.DigitalDiagnostics.", string.Empty ).Replace( "Lordatec.", string.Empty );
        }

        public static string GetContractFullNameWithoutPrefix( this Type type )
        {
            Check.ArgumentNotNull( type, nameof( type ) );

            // Also removes every "Contracts." segment, so a contracts namespace collapses into its
            // parent.
            return type.FullName?.Replace( "Lordatec.DigitalDiagnostics.", string.Empty ).Replace( "Lordatec.", string.Empty )
                .Replace( "Contracts.", string.Empty );
        }

        /// <summary>
        /// These members share the private finders. The element, key and value getters return null
        /// when the interface is absent, and the key and value getters read the first and second
        /// type arguments of the dictionary interface.
        /// </summary>
        public static bool IsGenericIDictionary( this Type type ) => GetGenericIDictionaryType( type ) != null;

        public static bool IsGenericIDictionaryWithStringKey( this Type type )
        {
            var dictType = GetGenericIDictionaryType( type );
            return dictType != null && dictType.GetGenericArguments()[ 0 ] == typeof( string );
        }

        public static bool IsGenericIList( this Type type ) => GetGenericIListType( type ) != null;

        public static bool IsGenericICollection( this Type type ) => GetGenericICollectionType( type ) != null;

        public static bool IsGenericIEnumerable( this Type type ) => GetGenericIEnumerableType( type ) != null;

        public static Type GetGenericIListElementType( this Type type ) => GetGenericIListType( type )?.GetGenericArguments()[ 0 ];

        public static Type GetGenericICollectionElementType( this Type type ) => GetGenericICollectionType( type )?.GetGenericArguments()[ 0 ];

        public static Type GetGenericIEnumerableElementType( this Type type ) => GetGenericIEnumerableType( type )?.GetGenericArguments()[ 0 ];

        public static Type GetGenericIDictionaryKeyType( this Type type ) => GetGenericIDictionaryType( type )?.GetGenericArguments()[ 0 ];

        public static Type GetGenericIDictionaryValueType( this Type type ) => GetGenericIDictionaryType( type )?.GetGenericArguments()[ 1 ];

        private static Type GetGenericIListType( Type type )
        {
            // An interface that is itself IList<T> is returned directly, since GetInterfaces omits
            // it. Otherwise the first implemented IList<> is returned, with no defined order when
            // there are several. The three finders below follow the same pattern.
            if( type != null && type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == typeof( IList<> ) )
                return type;

            return type.GetInterfaces().FirstOrDefault( t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof( IList<> ) );
        }

        private static Type GetGenericICollectionType( Type type )
        {
            if( type != null && type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == typeof( ICollection<> ) )
                return type;

            return type.GetInterfaces().FirstOrDefault( t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof( ICollection<> ) );
        }

        private static Type GetGenericIEnumerableType( Type type )
        {
            if( type != null && type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == typeof( IEnumerable<> ) )
                return type;

            return type.GetInterfaces().FirstOrDefault( t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof( IEnumerable<> ) );
        }

        private static Type GetGenericIDictionaryType( Type type )
        {
            if( type != null && type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == typeof( IDictionary<,> ) )
                return type;

            return type.GetInterfaces().FirstOrDefault( t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof( IDictionary<,> ) );
        }

        /// <summary>
        /// One cache for each question. Both live as long as the process and have no way to be
        /// cleared.
        /// </summary>
        private static readonly Cache<Type, bool> ImmutabilityCache = new Cache<Type, bool>();
        private static readonly Cache<Type, Type> NullableTypesCache = new Cache<Type, Type>();

        // @formatter:off
        private static readonly Type[] IntegralTypes = new Type[]
                                                       {
                                                           typeof( long ),
                                                           typeof( int ),
                                                           typeof( short ),
                                                           typeof( byte ),
                                                           typeof( ulong ),
                                                           typeof( uint ),
                                                           typeof( ushort ),
                                                           typeof( sbyte )
                                                       };
        // @formatter:on     
        private sealed class Cache<TKey, TValue>
        {
            public TValue GetOrCreate( TKey key, Func<TKey, TValue> factory )
            {
                // The lock is held while the factory runs, so each key is computed once even under
                // concurrent calls. If the factory throws, nothing is stored and the next call
                // tries again.
                lock( _cache )
                {
                    if( _cache.TryGetValue( key, out var value ) )
                        return value;

                    value = factory( key );
                    _cache[ key ] = value;

                    return value;
                }
            }

            private readonly Dictionary<TKey, TValue> _cache = new Dictionary<TKey, TValue>();
        }
    }
}
