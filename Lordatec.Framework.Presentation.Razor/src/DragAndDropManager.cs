/*
 * Holds a single static, nullable object slot that every caller shares.
 */
namespace Lordatec.Framework.Presentation.Razor;

internal sealed class DragAndDropManager
{
  internal static object? CurrentItem { get; set; }
}
