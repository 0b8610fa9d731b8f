using System;
using System.Windows;
using System.Windows.Threading;
using Lordatec.Installer.Provider;
using Lordatec.Installer.UserInterface;

namespace Lordatec.Installer.Bootstrapper
{
	/// <summary>
	/// Base WPF application for wix-burn UXs.
	/// </summary>
	public abstract class InstallerApplicationBase : Application
	{
		/// <summary>
		/// Logger for the error information from the installer.
		/// </summary>
		public ILogInstaller Log { get; protected set; }

		/// <summary>
		/// Windows handle to current UI window.
		/// </summary>
		public IntPtr HwndUi { get; protected set; } = new System.Windows.Forms.Form().Handle;

		/// <summary>
		/// Show error dialog in Main UI thread and wait till it's closed before returning.
		/// </summary>
		public void ShowAsyncErrorDialog(string caption, string message)
		{
			// Wait blocks until the dialog closes; called on the UI thread itself it would
			// deadlock.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Hand)))
				.Wait();
		}

		/// <summary>
		/// Show error dialog in Main UI thread and return immediately. The dialog will show once application calls Shutdown or Run
		/// and returns (so the dialog is modal to application).
		/// </summary>
		public void ShowErrorDialog(string caption, string message)
		{
			// The message is only queued, so it shows once the dispatcher pumps, and this call
			// returns straight away.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Hand)));
		}

		/// <summary>
		/// Show information dialog in Main UI thread and wait till it's closed before returning.
		/// </summary>
		public void ShowAsyncInfoDialog(string caption, string message)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk)))
				.Wait();
		}

		/// <summary>
		/// Show OkCancel dialog in Main UI thread and wait till it's closed before returning.
		/// </summary>
		public MessageBoxResult ShowAsyncOkCancelQuestionDialog(string caption, string message, string buttonTextOk = "", string buttonTextCancel = "")
		{
			// Set own modal button text.
			MessageBoxManager.Register();
			// An empty or null text leaves the default button label in place.
			if (!string.IsNullOrEmpty(buttonTextOk))
			{
				MessageBoxManager.OK = buttonTextOk;
			}
			if (!string.IsNullOrEmpty(buttonTextCancel))
			{
				MessageBoxManager.Cancel = buttonTextCancel;
			}

			// Show modal dialog.
			MessageBoxResult result = MessageBoxResult.Cancel;
			// The result starts as Cancel, so Cancel is returned if the dialog never runs.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => result = MessageBox.Show(message, caption, MessageBoxButton.OKCancel, MessageBoxImage.Question))).Wait();

			// Restore default button texts.
			MessageBoxManager.Unregister();

			return result;
		}
	}
}
