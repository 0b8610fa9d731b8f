namespace Lordatec.CloudDrive.Common.UnitOfWork;


/// <summary>
/// Callback that commits or rolls back.
/// </summary>
/// <param name="doCommit"><see langword="true"/> to commit, <see langword="false"/> to rollback.</param>
public delegate Task CommitOrRollback(bool doCommit);


/// <summary>
/// Describes the risk of committing before or after actual saving documents into the database.
/// Setting <see cref="OnCommit"/> callbacks with a <see cref="CommitRisk"/> allows documents to be
/// properly stored before <see cref="OnCommit"/> callbacks assume they are saved.
/// </summary>
public enum CommitRisk
{
    /// <summary>
    /// Commit the <see cref="ResourceManager"/> *after* database resources and cache have been persisted.
    /// Use this option for callbacks that rely on written documents.
    /// </summary>
    High,


    /// <summary>
    /// Commit the <see cref="ResourceManager"/> *before* database resources and cache have been persisted.
    /// Use this option for callbacks that do not rely on written documents.
    /// </summary>
    Low,


    /// <summary>
    /// No special commit handling required.
    /// </summary>
    None,


    /// <summary>
    /// Commit the <see cref="ResourceManager"/> *after* all other resources, for effects that cannot
    /// be taken back, such as notifying screens.
    /// </summary>
    Capricious
}
