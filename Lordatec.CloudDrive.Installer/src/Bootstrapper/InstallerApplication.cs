/*
 * Connects bootstrapper engine calls to the WPF installer window by running every engine-side call
 * on the UI dispatcher. ShowInstallerUi builds the shared InstallerModel and then either shows the
 * wizard or, in quiet mode, starts installing at once. StartInstallation marks the state model as
 * started and passes the chosen operation to the injected callback. While the install runs,
 * progress and deployment notices update Model.StateModel. OnInstallationComplete then shows an
 * error box, shows the finish page, or shuts down. Model is written only inside a queued
 * dispatcher action, so the update methods depend on that action having run first.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Lordatec.CloudDrive.Installer.UserInterface;
using Lordatec.Installer.Bootstrapper;
using Lordatec.Installer.Provider;
using WixToolset.Mba.Core;

namespace Lordatec.CloudDrive.Installer.Bootstrapper
{
    public sealed class InstallerApplication : InstallerApplicationBase
    {
        /// <summary>
        /// This hook launches the engine operation. Both StartInstallation and InstallWithoutUi
        /// reach it.
        /// </summary>
        private readonly StartInstallationCallback _startInstallationCallback;
        /// <summary>
        /// Copied onto the Model that ShowInstallerUi creates.
        /// </summary>
        private readonly ProductInfo _productInfo;

        public InstallerModel Model { get; private set; }

        public InstallerApplication(ILogInstaller log, StartInstallationCallback startInstallationCallback, ProductInfo productInfo)
        {
            _startInstallationCallback = startInstallationCallback;
            _productInfo = productInfo;
            Log = log;
        }

        public void ShowInstallerUi(bool installStarted, InstallOperation operation, string version, string uiMode)
        {
            // Model is assigned inside the queued action below, so this check only sees a model
            // built by an earlier call whose action has already run.
            if (Model != null)
            {
                throw new InvalidOperationException("We are already displaying a model");
            }

            Dispatcher.BeginInvoke
            (
                new Action
                (
                    () =>
                    {
                        // uiMode arrives as the enum's decimal text. "4" becomes Normal, and any
                        // other string, including "3", is stored as Quiet.
                        Model = new InstallerModel(operation)
                        {
                            ProductInfo = _productInfo,
                            Version = version,
                            UiMode = uiMode == ((int)UiMode.Normal).ToString() ? UiMode.Normal : UiMode.Quiet,
                        };

                        // Only "2" takes the windowless path. If the engine has not started yet,
                        // installation launches here. No wizard is created, so MainWindow stays
                        // unset.
                        if (uiMode == ((int)UiMode.Quiet).ToString())
                        {
                            if (!installStarted)
                            {
                                StartInstallation();
                            }

                            return;
                        }

                        var ui = new InstallerWizard(this);

                        // If installation began before the UI appeared, the state model is flagged
                        // as running and the wizard opens on the progress page instead of the
                        // welcome page.
                        if (installStarted)
                        {
                            Model.StateModel.StartInstallation(operation != InstallOperation.Layout);

                            ui.ShowProgressPage();
                        }
                        else
                        {
                            ui.ShowWelcomePage(operation);
                        }

                        // ConfirmRestart and OnInstallationComplete find the wizard through
                        // MainWindow, so it must be assigned here.
                        MainWindow = ui;
                        ui.Show();
                        // The handle is read after Show because a WPF window has no native handle
                        // until it is shown. Before then it would read as zero.
                        HwndUi = new WindowInteropHelper(ui).Handle;
                    }
                )
            );
        }

        public void InstallWithoutUi(InstallOperation operation)
        {
            // No Model or wizard is created on this path. Only the callback is queued.
            Dispatcher.BeginInvoke
            (
                new Action
                (
                    () =>
                    {
                        _startInstallationCallback(operation);
                    }
                )
            );
        }

        public void ConfirmRestart()
        {
            // Wait blocks the calling thread until the user dismisses the box and Shutdown has
            // been called, so the caller cannot continue past the restart notice.
            Dispatcher.BeginInvoke
            (
                DispatcherPriority.Normal,
                new Action
                (
                    () =>
                    {
                        MessageBox.Show
                        (
                            Translator.Nls["A system restart is required to continue the installation."],
                            Translator.Nls["System restart required"],
                            MessageBoxButton.OK,
                            MessageBoxImage.Exclamation,
                            MessageBoxResult.OK
                        );

                        (MainWindow as InstallerWizard)?.Close();

                        Shutdown();
                    }
                )
            ).Wait();
        }

        public void OnDeploymentMessage(bool running)
        {
            // Invoke is synchronous, so the calling thread waits until the state model has
            // recorded the change. Model must already be set.
            Dispatcher.Invoke
            (
                DispatcherPriority.Normal,
                new Action
                (
                    () =>
                    {
                        Model.StateModel.UpdateDeployment(running);
                    }
                )
            );
        }

        /// <summary>
        /// A nonzero status is treated as failure whatever its value. Zero leads to completion
        /// handling that depends on the operation and the UI mode.
        /// </summary>
        public void OnInstallationComplete(int status, LaunchAction plannedAction)
        {
            Dispatcher.Invoke
            (
                DispatcherPriority.Normal,
                new Action
                (
                    () =>
                    {
                        var ui = MainWindow as InstallerWizard;
                        if (status != 0)
                        {
                            ui?.Close();

                            // X8 pads to eight hex digits and prints negative ints in two's
                            // complement. For example, status -1 gives "0xFFFFFFFF".
                            var hexStatus = string.Format("0x{0:X8}", status);

                            // 0x80070642: installation canceled by user.
                            var message = hexStatus == "0x80070642"
                                ? Translator.Nls["The installation received an unexpected error:\nInstallation canceled by user."]
                                : Translator.Nls["The installation received an unexpected error:\n{0}.", hexStatus];

                            // For Modify or Repair, this text replaces either earlier message,
                            // including the cancel text, and names the planned action.
                            if (plannedAction == LaunchAction.Modify || plannedAction == LaunchAction.Repair)
                            {
                                message = Translator.Nls["The installation received an unexpected error: {0}. \n Please try again {1} with the original installation source.", string.Format("0x{0:X8}", status), plannedAction.ToString()];
                            }

                            // When the mode is not Normal, or no Model exists, no box appears and
                            // the application just shuts down.
                            if (Model?.UiMode == UiMode.Normal)
                            {
                                MessageBox.Show(
                                    message,
                                    Translator.Nls["An error occured"],
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Hand);
                            }

                            Shutdown();
                        }
                        else
                        {
                            // After a successful InstallWithoutUi run, Model is null, so this
                            // branch simply shuts down.
                            if (Model?.StateModel == null)
                            {
                                Shutdown();
                            }
                            else
                            {
                                Model.StateModel.CompleteInstallation();

                                // Layout closes and exits in every UI mode without reaching the
                                // finish page.
                                if (Model.InstallOperation == InstallOperation.Layout)
                                {
                                    ui?.Close();
                                    Shutdown();
                                    return;
                                }

                                if (Model.UiMode == UiMode.Normal)
                                {
                                    // We need verify this because we could have called `ConfirmRestart` and that could cause our
                                    // wizard to close and at that point our wizard is no longer a valid page to use.
                                    ui?.ShowFinishPage();
                                }
                                else
                                {
                                    // Non-Normal runs have no finish page, so the window closes
                                    // and the application exits.
                                    ui?.Close();
                                    Shutdown();
                                }
                            }
                        }
                    }
                )
            );
        }

        public void UpdateProgress(string packageId, int progressPercentage, int overallPercentage)
        {
            // Same rule as OnDeploymentMessage: this blocks until the state model has taken both
            // the per-package and the overall percentages.
            Dispatcher.Invoke
            (
                DispatcherPriority.Normal,
                new Action
                (
                    () =>
                    {
                        Model.StateModel.UpdateProgress(packageId, progressPercentage, overallPercentage);
                    }
                )
            );
        }

        internal void StartInstallation()
        {
            // The state model is flagged before the engine callback fires. The flag passed is
            // false only for Layout.
            Model.StateModel.StartInstallation(Model.InstallOperation != InstallOperation.Layout);
            _startInstallationCallback(Model.InstallOperation);
        }

        /// <summary>
        /// This is the signature of the launch hook supplied at construction. It receives the
        /// operation to run.
        /// </summary>
        public delegate void StartInstallationCallback(InstallOperation operation);
    }
}
