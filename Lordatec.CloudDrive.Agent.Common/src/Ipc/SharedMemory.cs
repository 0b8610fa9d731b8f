/*
 * Lets separate processes share one fixed-size byte region, guarded by a named mutex. CreateOrOpen
 * takes the mutex before creating or opening the map and returns it still held inside a
 * SharedMemoryLock, so the creator can fill the region before anyone else reads it. OpenExisting
 * and OpenExistingWithRetry attach to a region another process made, and Lock takes the mutex for
 * each later access. The raw pointer is pinned once in the constructor and released in Dispose. On
 * Windows the region is a named kernel section; elsewhere it is a file in the temp folder.
 */
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Common.Ipc;

public sealed class SharedMemory: IDisposable
{
    private readonly MemoryMappedFile _file;
    private readonly MemoryMappedViewAccessor _view;
    /// <summary>
    /// Pinned by AcquirePointer in the constructor and valid until Dispose calls ReleasePointer;
    /// every SharedMemoryLock hands out this same address.
    /// </summary>
    private readonly unsafe byte* _ptr;
    private readonly Mutex _mutex;
    /// <summary>
    /// Set through Interlocked.Exchange so the releases in Dispose run at most once, even with
    /// concurrent callers.
    /// </summary>
    private volatile int _disposed;
    
    /// <summary>
    /// Passing only a DACL flag with a null DACL leaves the object with no access restrictions, so
    /// processes in other accounts and sessions can open the section. A return of 0 means success.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "SetSecurityInfo", SetLastError = true, ExactSpelling = true, CharSet = CharSet.Unicode)]
    private static extern uint SetSecurityInfoByHandle(SafeHandle handle, uint objectType, uint securityInformation, [MarshalAs(UnmanagedType.LPArray)] byte[]? owner, [MarshalAs(UnmanagedType.LPArray)] byte[]? @group, [MarshalAs(UnmanagedType.LPArray)] byte[]? dacl, [MarshalAs(UnmanagedType.LPArray)] byte[]? sacl);
    
    private unsafe SharedMemory(MemoryMappedFile file, Mutex mutex, string key)
    {
        _file = file;
        _mutex = mutex;
        this.Key = key;
        _view = _file.CreateViewAccessor();
        // AcquirePointer adds a reference to the view handle; the matching ReleasePointer in
        // Dispose must run before the view is disposed.
        _view.SafeMemoryMappedViewHandle.AcquirePointer(ref _ptr);
        if (_ptr == (byte*)0)
        {
            _view.Dispose();
            _file.Dispose();
            throw new InvalidOperationException("Could not get pointer to shared memory");
        }
    }

    public string Key { get; }

    /// <summary>
    /// Holds the mutex from the moment it is created; disposing it releases the mutex. Mutex
    /// ownership belongs to a thread, so Dispose must run on the thread that acquired it, or
    /// ReleaseMutex throws. A default instance has no mutex, and its Dispose does nothing.
    /// </summary>
    public readonly struct SharedMemoryLock: IDisposable
    {
        public unsafe SharedMemoryLock(byte* pointer, Mutex mutex)
        {
            Pointer = pointer;
            Mutex = mutex;
        }

        public unsafe byte* Pointer { get; }
        public Mutex Mutex { get; }

        public unsafe IntPtr IntPtr => new(Pointer);

        public void Dispose() => Mutex?.ReleaseMutex();
    }

    /// <summary>
    /// https://stackoverflow.com/questions/6146577/creating-a-role-based-client-context-using-principalpermission
    /// </summary>
    public static bool CheckGlobalAccess()
    {
        // Off Windows, global sharing depends on whether the process runs privileged. On Windows
        // it depends on membership in the Administrators role.
        if (!OperatingSystem.IsWindows())
            return Environment.IsPrivilegedProcess;
        using var windowsIdentity = WindowsIdentity.GetCurrent();
        var principal = new WindowsPrincipal(windowsIdentity);
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }

    /// <summary>
    /// The mutex name always carries the "Global\\" prefix, whatever globallyShared is, so
    /// OpenExisting can find it under the same name.
    /// </summary>
    public static unsafe SharedMemoryLock CreateOrOpen(string name, int size, bool globallyShared, out SharedMemory sharedMemory)
    {
        Mutex mutex;
        if (OperatingSystem.IsWindows())
        {
            var mutexSecurity = new MutexSecurity();
            // Grants the World SID full control so processes under other accounts can open and
            // wait on the same mutex.
            mutexSecurity.AddAccessRule(
                new MutexAccessRule(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    MutexRights.FullControl,
                    AccessControlType.Allow));
            mutex = MutexAcl.Create(false, "Global\\SharedMemoryMutex_" + name, out _, mutexSecurity);
        }
        else
            mutex = new Mutex(false, "Global\\SharedMemoryMutex_" + name);
        // Blocks until owned and stays owned through the return, so the map is created and handed
        // back before any other process can lock it.
        mutex.WaitOne();
        MemoryMappedFile file;
        if (!OperatingSystem.IsWindows())
        {
            // The backslash becomes an underscore in the file name, e.g. "AgentIpc" shared
            // globally maps the temp file "Global_AgentIpc".
            file = OpenFileBacked(globallyShared ? "Global\\" + name : name, FileMode.OpenOrCreate, size);
        }
        else if (globallyShared)
        {
            file = MemoryMappedFile.CreateOrOpen("Global\\" + name, size, MemoryMappedFileAccess.ReadWrite);
            // Win32 values for DACL_SECURITY_INFORMATION and SE_KERNEL_OBJECT, passed to
            // SetSecurityInfo.
            const uint GRANT_SECURITY_INFORMATION_DACL       = 0x4;
            const uint SE_KERNEL_OBJECT                      = 0x1;
            Check.State(
                SetSecurityInfoByHandle(
                    file.SafeMemoryMappedFileHandle,
                    SE_KERNEL_OBJECT,
                    GRANT_SECURITY_INFORMATION_DACL,
                    null, null, null, null) == 0,
                "MemoryMappedFile set security failed");
        }
        else
        {
            file = MemoryMappedFile.CreateOrOpen(name ?? "", size, MemoryMappedFileAccess.ReadWrite);
        }
        sharedMemory = new SharedMemory(file, mutex, name);
        // Returns the mutex still held from the WaitOne above; the caller releases it by disposing
        // this lock.
        return new SharedMemoryLock(sharedMemory._ptr, mutex);
    }

    /// <summary>
    /// Attaches without taking the mutex; callers use Lock before touching the memory. On
    /// non-Windows, size 0 maps the whole existing file.
    /// </summary>
    public static SharedMemory OpenExisting(string name, bool globallyShared)
    {
        var mapName = globallyShared ? "Global\\" + name : name;
        return new SharedMemory(
            OperatingSystem.IsWindows() ? MemoryMappedFile.OpenExisting(mapName, MemoryMappedFileRights.ReadWrite) : OpenFileBacked(mapName, FileMode.Open, 0),
            Mutex.OpenExisting("Global\\SharedMemoryMutex_" + name), name);
    }

    /// <summary>
    /// Named memory maps exist on Windows only; elsewhere the same section is a file in the temp
    /// folder that every process maps (FileMode.Open throws FileNotFoundException when it is missing).
    /// </summary>
    private static MemoryMappedFile OpenFileBacked(string mapName, FileMode mode, int size) =>
        MemoryMappedFile.CreateFromFile(Path.Combine(Path.GetTempPath(), mapName.Replace('\\', '_')), mode, null, size, MemoryMappedFileAccess.ReadWrite);

    /// <summary>
    /// Tries the global name, then the local one, up to three rounds. The sleeps are 0, 10 and 20
    /// ms, about 30 ms in all. After that, one more global-then-local attempt lets its
    /// FileNotFoundException reach the caller. Only FileNotFoundException triggers a retry.
    /// </summary>
    public static SharedMemory OpenExistingWithRetry(string key)
    {
        for (int i = 0; i < 3; i++)
        {
            try
            {
                return OpenExisting(key, true);
            }
            catch (FileNotFoundException)
            {
                try
                {
                    return OpenExisting(key, false);
                }
                catch (FileNotFoundException)
                {
                    System.Threading.Thread.Sleep(i * 10);
                }
            }
        }
        try
        {
            return OpenExisting(key, globallyShared: true);
        }
        catch (FileNotFoundException)
        {
            return OpenExisting(key, globallyShared: false);
        }
    }
    
    /// <summary>
    /// Waits with no timeout; the returned lock must be disposed on this thread to let other
    /// processes in.
    /// </summary>
    public unsafe SharedMemoryLock Lock()
    {
        _mutex.WaitOne();
        return new SharedMemoryLock(_ptr, _mutex);
    }
    
    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
            return;
        // Order matters: the pointer reference is dropped before the view is disposed, then the
        // file and the mutex handle.
        _view.SafeMemoryMappedViewHandle.ReleasePointer();
        _view.Dispose();
        _file.Dispose();
        _mutex.Dispose();
    }
}
