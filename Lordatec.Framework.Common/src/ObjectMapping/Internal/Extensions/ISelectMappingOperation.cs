namespace Lordatec.Framework.Common.ObjectMapping.Internal.Extensions
{
    /// <summary>
    /// A selector of mapping operations; the repository sorts selectors by the convert, populate
    /// and proxy interfaces they implement.
    /// </summary>
    public interface ISelectMappingOperation
    {
    }
}
