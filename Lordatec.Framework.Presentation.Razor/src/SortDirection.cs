/*
 * None comes first, so default(SortDirection) means unsorted.
 */
namespace Lordatec.Framework.Presentation.Razor;

public enum SortDirection
{
  None,
  Ascending,
  Descending
}
