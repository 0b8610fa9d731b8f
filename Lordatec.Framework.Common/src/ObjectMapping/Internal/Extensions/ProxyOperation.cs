/*
 * Delegate that produces a proxy object from a source object.
 */
namespace Lordatec.Framework.Common.ObjectMapping.Internal.Extensions
{
    public delegate object ProxyOperation(object source);
}
