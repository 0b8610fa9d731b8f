/*
 * Marks stored documents, each carrying the string Id that keys cache lookups.
 */
namespace Lordatec.CloudDrive.Common.Documents;

public interface IDocument
{
    string Id { get; }
}
