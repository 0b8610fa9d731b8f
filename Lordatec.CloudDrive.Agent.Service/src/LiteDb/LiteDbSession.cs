/*
 * Implements a unit-of-work session over a LiteDB database. Upserts and deletes are buffered in
 * memory and written in one LiteDB transaction during a two-phase commit. Every operation goes
 * through Execute, which awaits a single database lock that is acquired on first use; the caller
 * that acquires it registers the session with the resource manager. Reads check the session cache
 * first, then the database, and hide documents that are pending deletion. PrepareCommitAsync
 * applies the buffered changes inside a transaction, and the returned callback commits or rolls
 * back, then releases the lock, which also marks the session disposed.
 */
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.Framework;
using LiteDB;
using System.Linq.Expressions;
using Unit = Lordatec.Framework.Unit;

namespace Lordatec.CloudDrive.Agent.Service.LiteDb;

public sealed class LiteDbSession : IResource, IDisposable
{
	private readonly AsyncLiteDatabase _database;
	private readonly ResourceManager _resourceManager;
	private readonly SessionCache _cache;
	/// <summary>
	/// The upsert and delete buffers never hold the same type and id together, because adding to
	/// one removes the matching entry from the other.
	/// </summary>
	private readonly HashSet<(Type type, IDocument document)> _upserts;
	private readonly HashSet<(Type type, string id)> _deletes;
	/// <summary>
	/// The acquisition task is shared, so concurrent callers await the same lock. It is null before
	/// first use and again after release.
	/// </summary>
	private Task<AsyncLiteDatabase.Lock>? _dbLock;
	private readonly object _acquireLock;
	private bool _disposed;

	public LiteDbSession(AsyncLiteDatabase database, ResourceManager resourceManager)
	{
		_database = database;
		_resourceManager = resourceManager;

		_cache = new SessionCache();
		_upserts = new HashSet<(Type, IDocument)>();
		_deletes = new HashSet<(Type, string)>();
		_acquireLock = new object();
	}

	private async Task<AsyncLiteDatabase.Lock> AcquireLock()
	{
		bool firstAcquisition = false;
		Task<AsyncLiteDatabase.Lock> task;

		// Only the check-and-assign runs under the monitor; the await happens outside it, because
		// a lock block cannot contain an await.
		lock (_acquireLock)
		{
			Check.NotDisposed(_disposed, this);

			if (_dbLock == null)
			{
				firstAcquisition = true;
				task = _dbLock = _database.AcquireLockAsync();
			}
			else
			{
				task = _dbLock;
			}
		}

		var @lock = await task;

		// Only the caller that started the acquisition registers the session, so it is registered
		// once.
		if (firstAcquisition)
		{
			_resourceManager.RegisterResource(this);
		}

		return @lock;
	}

	private async Task<T> Execute<T>(Func<LiteDatabase, T> op)
	{
		var @lock = await AcquireLock();
		return await @lock.WithDb(op);
	}

	public bool IsCommitted { get; private set; }

	public Task<TDocument?> GetAsync<TDocument>(string id)
		where TDocument : class, IDocument
	{
		return Execute<TDocument?>(db =>
		{
			CheckNotCommitted();

			// first check, if session cache contains the item
			if (_cache.TryGet(id, out TDocument? item))
			{
				return item;
			}

			// else load from db
			item = GetCollection<TDocument>(db).FindById(id);

			// A document that is pending deletion is reported as missing, even though the database
			// still holds it until commit.
			if (item == null || IsMarkedAsDeleted<TDocument>(item.Id))
			{
				return default;
			}

			// add to cache and return
			return _cache.GetOrAdd(item);
		});
	}

	public Task UpsertAsync<TDocument>(TDocument document)
		where TDocument : class, IDocument
	{
		return Execute(_ =>
		{
			CheckNotCommitted();

			// This fails when the cache already holds a different instance with the same ID.
			if (!_cache.TrySetOrAdd(document))
			{
				throw new ArgumentException("The session cache already contains a document with ID \"" + document.Id + "\" which is not the same as the document to upsert!");
			}

			_upserts.Add((typeof(TDocument), document));
			_deletes.RemoveAll(d => d.type == typeof(TDocument) && d.id == document.Id);

			return Unit.Default;
		});
	}

	public Task DeleteAsync<TDocument>(string id)
		where TDocument : class, IDocument
	{
		return Execute(_ =>
		{
			CheckNotCommitted();

			_cache.Remove<TDocument>(id);
			_upserts.RemoveAll(u => u.type == typeof(TDocument) && u.document.Id == id);
			_deletes.Add((typeof(TDocument), id));

			return Unit.Default;
		});
	}

	public async IAsyncEnumerable<TDocument> Query<TDocument>(Expression<Func<TDocument, bool>>? query = null)
		where TDocument : class, IDocument
	{
		// Creating the enumerator, each MoveNext and Dispose all run through Execute, so the lazy
		// database reads happen only while the session lock is held.
		IEnumerator<TDocument> enumerator = await Execute(db => QueryIntern(query, db).GetEnumerator());

		try
		{
			while (await Execute(_ => enumerator.MoveNext()))
			{
				yield return enumerator.Current;
			}
		}
		finally
		{
			await Execute(_ =>
			{
				enumerator.Dispose();
				return Unit.Default;
			});
		}
	}

	public async Task<TResult> DoWithCollectionAsync<TDocument, TResult>(Func<ILiteCollection<TDocument>, TResult> operation)
		where TDocument : class, IDocument
	{
		return await Execute(db => operation(db.GetCollection<TDocument>()));
	}

	private IEnumerable<TDocument> QueryIntern<TDocument>(Expression<Func<TDocument, bool>>? query, LiteDatabase db)
		where TDocument : class, IDocument
	{
		CheckNotCommitted();

		var fromCache = new Dictionary<string, TDocument>();

		var queryPredicate = query?.Compile();
		// Cached matches are yielded first. Their ids are kept so that database rows with the same
		// id are skipped.
		fromCache.AddRange(_cache.GetAll(query?.Compile()).ToDictionary(doc => doc.Id, doc => doc));

		foreach (var item in fromCache.Values)
		{
			yield return item;
		}

		var dbQuery = GetCollection<TDocument>(db);

		IEnumerable<TDocument> items = query != null ? dbQuery.Find(query) : dbQuery.FindAll();
		items = items.Where(doc => !fromCache.ContainsKey(doc.Id) && !IsMarkedAsDeleted<TDocument>(doc.Id));

		if (queryPredicate != null)
		{
			// The database matched stored values, while a cached version may differ. For example,
			// if "a" is stored with Size 5 and cached with Size 1, the query Size > 3 returns "a"
			// from the database, but the cached version fails the predicate, so "a" is dropped.
			items = items.Where(doc =>
			{
				if (_cache.TryGet<TDocument>(doc.Id, out var document))
				{
					return queryPredicate(document);
				}

				return true;
			});
		}

		foreach (var item in items)
		{
			yield return item;
		}
	}

	CommitRisk IResource.Risk => CommitRisk.High;

	public async Task<CommitOrRollback> PrepareCommitAsync()
	{
		return await Execute(db =>
		{
			CheckNotCommitted();

			bool transactionBegan = db.BeginTrans();
			Check.State(transactionBegan, "LiteDB already has a transaction");

			try
			{
				foreach (var (type, document) in _upserts)
				{
					// Lower-case type names match the collection naming used by GetCollection.
					var collection = db.GetCollection(type.Name.ToLower());
					collection.Upsert(document.Id, db.Mapper.ToDocument(type, document));
				}

				foreach (var (type, id) in _deletes)
				{
					var collection = db.GetCollection(type.Name.ToLower());
					collection.Delete(id);
				}

				// The session counts as committed once the writes succeed; the transaction is
				// finished later through the callback.
				IsCommitted = true;
				return new CommitOrRollback(CompleteTransaction);
			}
			catch (Exception ex)
			{
				// If the rollback also fails, the original error is wrapped as the inner
				// exception.
				transactionBegan = db.Rollback();

				if (!transactionBegan)
				{
					throw new InvalidOperationException("Could not rollback!", ex);
				}

				throw;
			}
		});
	}

	private Task CompleteTransaction(bool doCommit)
	{
		return Execute(db =>
		{
			try
			{
				if (doCommit)
				{
					var committed = db.Commit();
					Check.State(committed, "Failed to commit transaction!");
				}
				else
				{
					var rolledBack = db.Rollback();
					Check.State(rolledBack, "Failed to rollback transaction!");
				}

				return Unit.Default;
			}
			finally
			{
				// The lock is released whether the commit or rollback succeeds or throws.
				ReleaseLock();
			}
		});
	}

	private bool IsMarkedAsDeleted<TDocument>(string documentId)
		where TDocument : class, IDocument
	{
		return _deletes.Contains((typeof(TDocument), documentId));
	}

	private void CheckNotCommitted()
	{
		Check.State(!IsCommitted, "Session already committed!");
	}

	public static ILiteCollection<TDocument> GetCollection<TDocument>(LiteDatabase db)
	{
		return db.GetCollection<TDocument>(typeof(TDocument).Name.ToLower());
	}

	public void Dispose()
	{
		ReleaseLock();
	}

	private void ReleaseLock()
	{
		Task<AsyncLiteDatabase.Lock>? dbLock;

		lock (_acquireLock)
		{
			// Repeated calls do nothing. Once disposed, AcquireLock throws, so the session cannot
			// be reused.
			if (_disposed)
			{
				return;
			}

			_disposed = true;

			if (_dbLock == null)
			{
				return;
			}

			dbLock = _dbLock;
			_dbLock = null;
		}

		// This blocks until any pending acquisition finishes, then disposes the lock to hand the
		// database back.
		dbLock.Result.Dispose();
	}
}
