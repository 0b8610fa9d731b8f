/*
 * Void counterpart of PopulateFunc that takes source and target and returns nothing.
 */
namespace Lordatec.Framework.Common.ObjectMapping.Internal.Extensions
{
    public delegate void PopulateOperation(object source, object target);
}
