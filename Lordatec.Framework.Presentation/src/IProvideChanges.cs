/*
 * Tracks changes and adds listing, commit and discard of them.
 */
namespace Lordatec.Framework.Presentation
{
    public interface IProvideChanges : ITrackChanges
    {
        PropertyChange[] GetChanges();
        void CommitChanges();
        void DiscardChanges();
    }
}
