using System.Linq.Expressions;

namespace Lordatec.CloudDrive.Common.Documents;


/// <summary>
/// The main interface to interact with documents.
/// </summary>
public interface IRepository<TDocument> where TDocument : class, IDocument
{
    /// <summary>
    /// Retrieves a document by its ID.
    /// </summary>
    Task<TDocument> GetAsync(string id);


    /// <summary>
    /// Updates or inserts a document.
    /// If the document does not have an ID, one will be generated automatically.
    /// </summary>
    Task UpsertAsync(TDocument document);


    /// <summary>
    /// Finds all documents that match the specified filter.
    /// </summary>
    IAsyncEnumerable<TDocument> Find(Expression<Func<TDocument, bool>> predicate = null);


    /// <summary>
    /// Deletes the document with the specified ID.
    /// </summary>
    Task DeleteAsync(string id);


    /// <summary>
    /// Asynchronously deletes all documents that match the specified filter.
    /// </summary>
    Task DeleteAllAsync(Expression<Func<TDocument, bool>> predicate, CancellationToken ct);


    /// <summary>
    /// Asynchronously deletes all documents.
    /// </summary>
    Task DeleteAllAsync(CancellationToken cancellationToken) => DeleteAllAsync(null, cancellationToken);
}
