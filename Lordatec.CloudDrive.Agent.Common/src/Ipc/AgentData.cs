/*
 * Immutable snapshot of the agent's service state plus a URL, serialized into a fixed 4 KB buffer
 * for shared memory. Write stores an Int32 state followed by a length-prefixed string. Read
 * reverses this and returns the shared Uninitialized instance when the state is zero, so a fresh
 * zero-filled buffer reads as uninitialized without touching the string. ChangeState copies the
 * URL into a new instance with another state.
 */
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Common.Ipc;

public sealed class AgentData: System.IEquatable<AgentData>
{
    /// <summary>
    /// Only instance with an empty URL; CreateNew and ChangeState both refuse to produce this
    /// state.
    /// </summary>
    public static readonly AgentData Uninitialized = new(State.Uninitialized, string.Empty);
    public const string SharedMemoryName = "AgentIpc";
    public const int SharedMemorySize = 4 * 1024;

    public State ServiceState { get; }
    public String Url { get; }
    
    public static AgentData CreateNew(string url, State state)
    {
        Check.Argument(!String.IsNullOrWhiteSpace(url), "!string.IsNullOrWhiteSpace(url)");
        Check.Argument(url.StartsWith("http"), "url.StartsWith('http')");
        // Uninitialized is reserved for buffers never written, so a real writer can't be mistaken
        // for an empty one.
        Check.Argument(state != State.Uninitialized, "state != State.Uninitialized");
        return new AgentData(state, url);
    }

    public static AgentData Read(byte[] buffer)
    {
        Check.ArgumentNotNull(buffer, nameof(buffer));
        Check.Argument(buffer.Length >= SharedMemorySize, "buffer.Length >= SharedMemorySize");
        using var stream = new MemoryStream(buffer);
        using var reader = new BinaryReader(stream);
        var state = (State)reader.ReadInt32();
        if (state == State.Uninitialized)
            return Uninitialized;
        // ReadString reads a 7-bit encoded length prefix, then that many UTF-8 bytes.
        var url = reader.ReadString();
        return new AgentData(state, url);
    }
    
    public void Write(byte[] buffer)
    {
        Check.ArgumentNotNull(buffer, nameof(buffer));
        Check.Argument(buffer.Length >= SharedMemorySize, "buffer.Length >= SharedMemorySize");
        using var stream = new MemoryStream(buffer);
        using var writer = new BinaryWriter(stream);
        writer.Write((int)ServiceState);
        // The MemoryStream over the caller's array can't grow, so a URL whose encoded form exceeds
        // the space after the 4-byte state throws instead of resizing.
        writer.Write(Url);
    }

    private AgentData(State serviceState, string url)
    {
        ServiceState = serviceState;
        Url = url;
    }

    public AgentData ChangeState(State state)
    {
        Check.Argument(state != State.Uninitialized, "state != State.Uninitialized");
        // A URL is only valid on a non-Uninitialized instance, so the shared Uninitialized value
        // can't be turned into a running state with an empty URL.
        Check.State(ServiceState != State.Uninitialized, "ServiceState != State.Uninitialized");
        return new AgentData(state, Url);
    }

    public enum State
    {
        Uninitialized,
        Running,
        VistaSoftMissing,
        NotLinkedWithLordatecId,
        NoActiveSubscription,
        UploadFailure,
        RestoreFailure,
        VistaSoftDataMismatch,
        VistaSoftVersionMismatch,
        Outdated,
        LowStorageSpace,
        VistaSoftEncryptionDefect,
    }

    public bool Equals(AgentData? other)
    {
        if (other == null)
            return false;
        if (ReferenceEquals(this, other))
            return true;
        return ServiceState == other.ServiceState && string.Equals(Url, other.Url, StringComparison.InvariantCulture);
    }

    /// <summary>
    /// Omits the URL part when it is empty, e.g. Uninitialized prints "AgentData[Uninitialized]".
    /// </summary>
    public override string ToString() => $"AgentData[{ServiceState}{(string.IsNullOrEmpty(Url) ? "" : " @ " + Url)}]";
}
