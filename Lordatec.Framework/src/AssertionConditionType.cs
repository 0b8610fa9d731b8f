/*
 * Lists conditions an assertion checks: true, false, null or non-null.
 */
namespace Lordatec.Framework;

public enum AssertionConditionType
{
    IS_TRUE,
    IS_FALSE,
    IS_NULL,
    IS_NOT_NULL
}
