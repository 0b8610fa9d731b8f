/*
 * Ways a merge can treat an existing target: keep, replace, or fail.
 */
namespace Lordatec.Framework;

public enum MergeOptions
{
    KeepTarget,
    ReplaceTarget,
    FailWithException
}
