// Makes the service's HTTPS certificate on this machine. Program.ConfigureKestrel loads the
// certificate "VistaSoftCloudDrive" from the My store (LocalMachine on Windows, where the installer
// puts it; CurrentUser elsewhere): a self-signed one for 127.0.0.1 and localhost, for server
// authentication, trusted through the CurrentUser Root store, as Kestrel takes only a valid one.
// Does nothing when a valid one with its private key is there.  Run: dotnet run make-cert.cs
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

const string Subject = "VistaSoftCloudDrive";

using (var my = new X509Store(StoreName.My, StoreLocation.CurrentUser))
{
    my.Open(OpenFlags.ReadOnly);
    if (my.Certificates.Find(X509FindType.FindBySubjectName, Subject, validOnly: true).Any(c => c.HasPrivateKey))
    {
        Console.WriteLine($"certificate {Subject}: present");
        return;
    }
}

using var key = RSA.Create(2048);
var request = new CertificateRequest($"CN={Subject}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], critical: false));
var names = new SubjectAlternativeNameBuilder();
names.AddIpAddress(IPAddress.Loopback);
names.AddDnsName("localhost");
request.CertificateExtensions.Add(names.Build());

using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(2));
using var withKey = X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
using var publicOnly = X509CertificateLoader.LoadCertificate(created.RawData);

using (var my = new X509Store(StoreName.My, StoreLocation.CurrentUser))
{
    my.Open(OpenFlags.ReadWrite);
    my.Add(withKey);
}
using (var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
{
    root.Open(OpenFlags.ReadWrite);
    root.Add(publicOnly);
}
Console.WriteLine($"certificate {Subject}: made ({created.Thumbprint})");
