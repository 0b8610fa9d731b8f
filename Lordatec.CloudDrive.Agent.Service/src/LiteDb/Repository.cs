/*
 * A generic repository that forwards get, upsert, query and delete calls for one document type to
 * the shared LiteDbSession. Subclasses reach the same session through the protected Session
 * property for their own queries.
 */
namespace Lordatec.CloudDrive.Agent.Service.LiteDb;

using Lordatec.CloudDrive.Common.Documents;
using System.Linq.Expressions;

public class Repository<TDocument>(LiteDbSession session) : IRepository<TDocument>
    where TDocument: class, IDocument
{
    protected LiteDbSession Session { get; } = session;

    public Task<TDocument?> GetAsync(string id)
    {
        return Session.GetAsync<TDocument>(id);
    }

    public Task UpsertAsync (TDocument document)
    {
        return Session.UpsertAsync(document);
    }

    public IAsyncEnumerable<TDocument> Find (Expression<Func<TDocument, bool>>? predicate = null)
    {
        return Session.Query(predicate);
    }

    public Task DeleteAsync(string id)
    {
        return Session.DeleteAsync<TDocument>(id);
    }

    /// <summary>
    /// Deletes matches one by one as the query yields them. Cancellation is checked only between
    /// documents, so stopping midway leaves the already deleted ones removed.
    /// </summary>
    public async Task DeleteAllAsync(Expression<Func<TDocument, bool>> predicate, CancellationToken ct)
    {
        await foreach (var doc in Find(predicate).WithCancellation(ct))
        {
            await DeleteAsync(doc.Id);
        }
    }
}
