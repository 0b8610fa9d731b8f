namespace Lordatec.CloudDrive.Agent.Service.VistaSoft;

/// <summary>
/// Watches one file until the returned object is disposed, calling back when it changes or is
/// deleted.
/// </summary>
public delegate IDisposable ObserveFileChanges(string filePath, Action onChange, Action? onDeleted = null);
