/*
 * Converts an object to a target type with optional options, and reports whether a conversion
 * between two types exists.
 */
using System;

namespace Lordatec.Framework.Common.ObjectMapping
{
    public interface IConvertObjects
    {
        object Convert(object source, Type targetType, MappingOptions? options = null);

        bool HasConversion(Type sourceType, Type targetType);
    }
}
