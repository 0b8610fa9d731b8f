using Lordatec.CloudDrive.Installer.Bootstrapper;
using Lordatec.CloudDrive.Installer.Builder;

// Builds the product's MSI and bundle into the libs folder beside the workspace (see BundleBuilder).
new BundleBuilder(CloudDriveBootstrapper.ProductInfo).Build();
