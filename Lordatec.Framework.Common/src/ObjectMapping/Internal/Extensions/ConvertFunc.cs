/*
 * Untyped delegate that turns one source object into a converted object.
 */
namespace Lordatec.Framework.Common.ObjectMapping.Internal.Extensions
{
    public delegate object ConvertFunc(object source);
}
