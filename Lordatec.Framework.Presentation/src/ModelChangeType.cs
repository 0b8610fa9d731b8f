/*
 * Kinds of model change: property change, nested model added or removed.
 */
namespace Lordatec.Framework.Presentation
{
    public enum ModelChangeType
    {
        PropertyChanged,
        NestedModelAdded,
        NestedModelRemoved
    }
}
