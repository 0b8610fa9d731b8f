using Lordatec.Framework;
using System.Diagnostics.CodeAnalysis;

namespace Lordatec.CloudDrive.Common.Documents;

/// <summary>
/// Documents are keyed by ID and then held by reference. A single ID may hold several documents,
/// but at most one instance per exact runtime type should be kept.
/// </summary>
public sealed class SessionCache
{
    private readonly Dictionary<string, HashSet<IDocument>> _documents = [];


    /// <summary>
    /// Retrieves the specified document.
    /// </summary>
    public bool TryGet<TDocument>(
        string documentId,
        [NotNullWhen(true)] out TDocument? document)
        where TDocument : class, IDocument
    {
        document = null;

        if (_documents.TryGetValue(documentId, out var documents))
        {
            // Take(2) is enough to detect a duplicate without enumerating the whole set.
            var typedDocuments = documents.OfType<TDocument>().Take(2).ToArray();

            // Throws when two cached documents with this ID are both assignable to TDocument, for
            // example a base type requested while two derived types are cached.
            Check.StateF(
                typedDocuments.Length < 2,
                $"The repository contains more than one {typeof(TDocument).Name} with ID \"{documentId}\"!");

            document = typedDocuments.FirstOrDefault();
        }

        return document is not null;
    }


    /// <summary>
    /// Adds the document to the cache unless a document of its type is already cached.
    /// Returns whether the cache now holds this very instance.
    /// <para>
    /// Use this method if you depend on a specific instance being returned on subsequent reads.
    /// </para>
    /// </summary>
    public bool TrySetOrAdd<TDocument>(TDocument document)
        where TDocument : class, IDocument
    {
        if (_documents.TryGetValue(document.Id, out var documents))
        {
            // Matching uses the exact runtime type, so a derived-type document does not block a
            // base-type document with the same ID.
            if (documents.FirstOrDefault(doc => doc.GetType() == document.GetType()) is IDocument existing)
                #pragma warning disable CS8604 // Possible null reference argument.
                return ReferenceEquals(existing, document);
                #pragma warning restore CS8604 // Possible null reference argument.
        }

        // documents is null here only when the ID was not found, because the out value defaults to
        // null.
        if (documents == null)
        {
            // The reference comparer keeps distinct instances separate even if the document type
            // overrides Equals.
            documents = new(ReferenceEqualityComparer.Instance);
            _documents.Add(document.Id, documents);
        }

        documents.Add(document);
        return true;
    }


    public IEnumerable<TDocument> GetAll<TDocument>(Func<TDocument, bool>? predicate = null)
        where TDocument : class, IDocument
    {
        // Scans every cached entry, so the cost grows with the cache size.
        var result = _documents.SelectMany(kvp => kvp.Value).OfType<TDocument>();

        return predicate is null ? result : result.Where(predicate);
    }


    /// <summary>
    /// Gets or adds the specified document.
    /// </summary>
    public TDocument GetOrAdd<TDocument>(TDocument document) where TDocument : class, IDocument
    {
IDocument? existing = null;

        if (_documents.TryGetValue(document.Id, out var documents))
        {
            // The reference comparer means this finds only the same instance. Otherwise the code
            // falls back to any cached document of the same exact type.
            if (!documents.TryGetValue(document, out existing))
            {
                existing = documents.FirstOrDefault(doc => doc.GetType() == document.GetType());
            }
        }

// The existing cached instance wins over the argument, so callers should use the returned value.
if (existing is not null)
            return (TDocument)existing;

        if (documents == null)
        {
            documents = new(ReferenceEqualityComparer.Instance);
            _documents.Add(document.Id, documents);
        }

        documents.Add(document);

        return document;
    }


    /// <summary>
    /// Removes all cached documents with documentId that is compatible with TDocument type.
    /// </summary>
    public void Remove<TDocument>(string documentId)
    {
        if (_documents.TryGetValue(documentId, out var documents))
            documents.RemoveAll(typeof(TDocument).IsInstanceOfType);
    }
}
