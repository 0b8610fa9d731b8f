/*
 * Produces an object of the given target type from a source object.
 */
using System;

namespace Lordatec.Framework.Common.ObjectMapping
{
    public interface IProxyObjects
    {
        object ProxyTo(object source, Type targetType);
    }
}
