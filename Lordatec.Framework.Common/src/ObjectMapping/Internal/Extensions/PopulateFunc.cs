/*
 * Populates target from source and returns an object, which is non-null whenever target is
 * non-null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lordatec.Framework.Common.ObjectMapping.Internal.Extensions
{
    [return: NotNullIfNotNull("target")]
    public delegate object PopulateFunc(object source, object target);
}
