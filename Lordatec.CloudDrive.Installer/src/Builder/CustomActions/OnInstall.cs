using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using WixToolset.Dtf.WindowsInstaller;
using static Lordatec.CloudDrive.Installer.Builder.Constants;

namespace Lordatec.CloudDrive.Installer.Builder.CustomActions
{
   /// <summary>
   /// Custom actions of the MSI package's install. They run deferred and elevated, so they read the properties
   /// they need from the session's CustomActionData (see BundleBuilder.GetDeferredActionProperties).
   /// </summary>
   public static class OnInstall
   {
      /// <summary>
      /// Subject of the agent's HTTPS certificate: the service's Kestrel loads it by this name from the machine's
      /// personal store.
      /// </summary>
      public const string CertificateName = "VistaSoftCloudDrive";

      /// <summary>
      /// Creates the self-signed HTTPS certificate of the agent's web UI (localhost, 127.0.0.1) with its private key,
      /// in the personal store, and trusts it, since the service loads only a valid certificate.
      /// </summary>
      [CustomAction]
      public static ActionResult BuildCertificate(Session session)
      {
         using var key = RSA.Create(2048);
         var request = new CertificateRequest("CN=" + CertificateName, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
         var names = new SubjectAlternativeNameBuilder();
         names.AddDnsName("localhost");
         names.AddIpAddress(IPAddress.Loopback);
         request.CertificateExtensions.Add(names.Build());
         // Kestrel takes only certificates meant for server authentication.
         request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
         using var created = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10));
         // Loaded again from its export so the private key is kept in the machine's key store, where the service reads it.
         using var certificate = X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null,
            X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);

         var location = OperatingSystem.IsWindows() ? StoreLocation.LocalMachine : StoreLocation.CurrentUser;
         using (var personal = new X509Store(StoreName.My, location))
         {
            personal.Open(OpenFlags.ReadWrite);
            personal.Add(certificate);
         }
         using (var trusted = new X509Store(StoreName.Root, location))
         {
            trusted.Open(OpenFlags.ReadWrite);
            trusted.Add(X509CertificateLoader.LoadCertificate(certificate.RawData));
         }

         session.Log($"Certificate {certificate.Subject} ({certificate.Thumbprint}) added to the {location} store.");
         return ActionResult.Success;
      }

      /// <summary>
      /// Starts the tray application once the package is installed; after an update the tray tells the user it
      /// finished.
      /// </summary>
      [CustomAction]
      public static ActionResult StartTrayApplicationAfterInstall(Session session)
      {
         return StartTray(session, "updateSuccess");
      }

      /// <summary>
      /// Starts the tray application again when the install is rolled back; after a failed update the tray tells the
      /// user so.
      /// </summary>
      [CustomAction]
      public static ActionResult StartTrayApplicationAfterRollback(Session session)
      {
         return StartTray(session, "updateFailure");
      }

      /// <summary>
      /// Ends the running tray applications: each closes itself when its update semaphore is released; one that has
      /// none is ended.
      /// </summary>
      [CustomAction]
      public static ActionResult StopTrayProcess(Session session)
      {
         foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(TrayExecutableName)))
         {
            if (Semaphore.TryOpenExisting($"Global\\AgentTrayUpdate_{process.Id}", out var semaphore))
            {
               using (semaphore)
               {
                  semaphore.Release();
               }
            }
            else
            {
               process.Kill();
            }

            process.WaitForExit();
            session.Log($"Tray process {process.Id} stopped.");
         }

         return ActionResult.Success;
      }

      /// <summary>
      /// Ends the running agent, so its files can be replaced or removed.
      /// </summary>
      [CustomAction]
      public static ActionResult StopAgentProcess(Session session)
      {
         foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(AgentExecutableName)))
         {
            process.Kill();
            process.WaitForExit();
            session.Log($"Agent process {process.Id} stopped.");
         }

         return ActionResult.Success;
      }

      private static ActionResult StartTray(Session session, string updateArgument)
      {
         var data = session.CustomActionData;
         bool isUpdate = !string.IsNullOrEmpty(data[EngineConstants.FoundPreviousVersion]) || !string.IsNullOrEmpty(data[EngineConstants.UpgradingProductCode]);
         string binaries = data[EngineConstants.BinariesDir];
         Process.Start(new ProcessStartInfo(Path.Combine(binaries, TrayExecutableName), isUpdate ? updateArgument : string.Empty)
         {
            WorkingDirectory = binaries
         });
         session.Log("Tray application started.");
         return ActionResult.Success;
      }
   }
}
