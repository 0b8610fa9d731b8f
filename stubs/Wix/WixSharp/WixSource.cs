// Stand-in for WixSharp (not served here): the shared parts of the project and bundle model. The
// stand-in doesn't run the WiX toolset: Build/BuildMsi write the WiX source (.wxs XML) of what they
// were given to the output path.
using System.Xml.Linq;

namespace WixSharp
{
    /// <summary>An element of the WiX source.</summary>
    public abstract class WixEntity
    {
        internal abstract XElement ToXml();
    }

    public sealed class Id
    {
        public Id(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    /// <summary>A WiX extension: its XML namespace and the version to build with.</summary>
    public sealed class WixExtension
    {
        public static readonly WixExtension UI = new("ui", "http://wixtoolset.org/schemas/v4/wxs/ui");
        public static readonly WixExtension Util = new("util", "http://wixtoolset.org/schemas/v4/wxs/util");
        public static readonly WixExtension Bal = new("bal", "http://wixtoolset.org/schemas/v4/wxs/bal");
        public static readonly WixExtension NetFx = new("netfx", "http://wixtoolset.org/schemas/v4/wxs/netfx");

        private WixExtension(string prefix, string xmlNamespace)
        {
            Prefix = prefix;
            XmlNamespace = xmlNamespace;
        }

        public string Prefix { get; }
        public XNamespace XmlNamespace { get; }
        public string PreferredVersion { get; set; }
    }

    public enum RegistryHive { LocalMachine, CurrentUser }

    public enum HashAlgorithmType { sha1, sha256 }

    public enum StoreType { commonName, sha1Hash, authroot }

    public enum SignOutputLevel { none, verbose, debug }

    /// <summary>How the output is signed after the build (by WixTools.SignTool).</summary>
    public class DigitalSignature
    {
        public HashAlgorithmType HashAlgorithm { get; set; }
        public Uri TimeUrl { get; set; }
        public StoreType CertificateStore { get; set; }
        public SignOutputLevel OutputLevel { get; set; }
        public string OptionalArguments { get; set; }
    }

    internal static class WixSource
    {
        internal static readonly XNamespace Wix = "http://wixtoolset.org/schemas/v4/wxs";

        /// <summary>An attribute, or none for a null value; booleans are written as yes/no.</summary>
        internal static XAttribute Attr(XName name, object value) =>
            value is null ? null : new XAttribute(name, value is bool flag ? (flag ? "yes" : "no") : value);

        internal static XElement Root(IEnumerable<WixExtension> extensions, XElement content) =>
            new(Wix + "Wix", extensions.Distinct().Select(e => new XAttribute(XNamespace.Xmlns + e.Prefix, e.XmlNamespace)), content);

        internal static string Save(XElement wix, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            new XDocument(new XComment($" WiX source written by the WixSharp stand-in (stubs/Wix); build it with WiX {WixSharp.CommonTasks.CommonTasks.WixTools.WixVersion} "), wix).Save(path);
            return path;
        }
    }
}

namespace WixSharp.CommonTasks
{
    public static class CommonTasks
    {
        /// <summary>Where the WiX toolset and its extensions come from, and the tool that signs.</summary>
        public static class WixTools
        {
            public static string WixVersion { get; private set; }
            public static string WixExtensionsDir { get; set; }
            public static string SignTool { get; set; }

            public static void SetWixVersion(string workingDirectory, string version) => WixVersion = version;
        }
    }
}
