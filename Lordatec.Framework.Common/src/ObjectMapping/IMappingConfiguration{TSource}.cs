/*
 * Second fluent step, which fixes the target type for an already chosen source type.
 */
namespace Lordatec.Framework.Common.ObjectMapping
{
    public interface IMappingConfiguration<out TSource>
    {
        IMappingConfiguration<TSource, TTarget> To<TTarget>();
    }
}
