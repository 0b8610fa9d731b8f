/*
 * Lets non-generic callers get the all, readable and writable property lists of PropertyCache<T>.
 * It closes that class over a runtime type and uses reflection to invoke its non-public static
 * getters by name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Lordatec.Framework
{
    public static class PropertyCache
    {
        public static IEnumerable<PropertyInfo> GetAllPropertiesFor( Type type )
        {
            // MakeGenericType throws if the type breaks a constraint of PropertyCache<T>. Invoke
            // gets a null target because the getter is static, and the cast throws if the result
            // is not a sequence of PropertyInfo.
            return (IEnumerable<PropertyInfo>)typeof( PropertyCache<> ).MakeGenericType( type )
                .GetMethod( "GetAllProperties", BindingFlags.NonPublic | BindingFlags.Static )
                .Invoke( null, null );
        }

        public static IEnumerable<PropertyInfo> GetReadablePropertiesFor( Type type )
        {
            return (IEnumerable<PropertyInfo>)typeof( PropertyCache<> ).MakeGenericType( type )
                .GetMethod( "GetReadableProperties", BindingFlags.NonPublic | BindingFlags.Static )
                .Invoke( null, null );
        }

        public static IEnumerable<PropertyInfo> GetWritablePropertiesFor( Type type )
        {
            return (IEnumerable<PropertyInfo>)typeof( PropertyCache<> ).MakeGenericType( type )
                .GetMethod( "GetWritableProperties", BindingFlags.NonPublic | BindingFlags.Static )
                .Invoke( null, null );
        }
    }
}
