/*
 * Populates an existing target from a source, with both types passed explicitly along with
 * optional options.
 */
using System;

namespace Lordatec.Framework.Common.ObjectMapping
{
    public interface IPopulateObjects
    {
        void Populate(object source, object target, Type sourceType, Type targetType, MappingOptions? options = null);
    }
}
