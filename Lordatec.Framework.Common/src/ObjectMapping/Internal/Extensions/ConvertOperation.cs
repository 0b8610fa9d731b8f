/*
 * Same shape as ConvertFunc; the convert selector returns it inside a Selection.
 */
namespace Lordatec.Framework.Common.ObjectMapping.Internal.Extensions
{
    public delegate object ConvertOperation(object source);
}
