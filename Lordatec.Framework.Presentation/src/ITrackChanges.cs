/*
 * Reports whether an object has changes.
 */
namespace Lordatec.Framework.Presentation
{
    public interface ITrackChanges
    {
        bool IsChanged { get; }
    }
}
