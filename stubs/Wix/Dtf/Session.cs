// Stand-in for WixToolset.Dtf.WindowsInstaller (the custom action side of Windows Installer, not
// served here): the session a custom action gets, its CustomActionData and the result codes. The
// stand-in session is made from the CustomActionData string that Windows Installer hands a
// deferred action ("NAME=value;NAME2=value2"), and logs to the console.
namespace WixToolset.Dtf.WindowsInstaller
{
    public enum ActionResult { Success, UserExit, Failure, NotExecuted }

    /// <summary>Marks a method as a custom action entry point.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    /// <summary>The properties handed to a deferred custom action.</summary>
    public sealed class CustomActionData : Dictionary<string, string>
    {
        public CustomActionData(string data)
        {
            foreach (var pair in data.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = pair.IndexOf('=');
                this[pair[..separator]] = pair[(separator + 1)..];
            }
        }
    }

    public sealed class Session
    {
        public Session(string customActionData)
        {
            CustomActionData = new CustomActionData(customActionData);
        }

        public CustomActionData CustomActionData { get; }

        public void Log(string message) => Console.WriteLine(message);
    }
}
