/*
 * Bit flags naming source, target or both; SourceAndTarget is 3, with both bits set.
 */
namespace Lordatec.Framework.Common.ObjectMapping.Internal.Extensions
{
    public enum ExactTypesUsed
    {
        None = 0,
        Source = 1,
        Target = 2,
        SourceAndTarget = Source | Target
    }
}
