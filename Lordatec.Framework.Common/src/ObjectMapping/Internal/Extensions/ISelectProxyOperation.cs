/*
 * Unlike the convert and populate selectors, returns a proxy operation directly rather than a
 * Selection.
 */
using System;

namespace Lordatec.Framework.Common.ObjectMapping.Internal.Extensions
{
    public interface ISelectProxyOperation : ISelectMappingOperation
    {
        ProxyOperation Select(Type sourceType, Type proxyType);
    }
}
