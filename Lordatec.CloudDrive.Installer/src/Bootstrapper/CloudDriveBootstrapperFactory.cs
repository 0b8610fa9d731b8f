/*
 * Registers the factory through the assembly attribute. A failure while creating the bootstrapper
 * is shown in a message box, written to the console and rethrown, so the host still sees the
 * failure.
 */
using System;
using System.Windows;
using WixToolset.Mba.Core;

[assembly: BootstrapperApplicationFactory(typeof(Lordatec.CloudDrive.Installer.Bootstrapper.CloudDriveBootstrapperFactory))]

namespace Lordatec.CloudDrive.Installer.Bootstrapper
{
    public class CloudDriveBootstrapperFactory : BaseBootstrapperApplicationFactory
    {
        protected override IBootstrapperApplication Create(IEngine engine, IBootstrapperCommand command)
        {
            try
            {
                return new CloudDriveBootstrapper(engine, command);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Console.WriteLine(ex);
                throw;
            }

        }
    }
}
