/*
 * Entry point of fluent mapping setup: name the source type alone, or source and target together.
 */
namespace Lordatec.Framework.Common.ObjectMapping
{
    public interface IMappingConfiguration
    {
        IMappingConfiguration<TSource> Map<TSource>();

        IMappingConfiguration<TSource, TTarget> Map<TSource, TTarget>();
    }
}
