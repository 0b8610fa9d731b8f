using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace Lordatec.Installer.UserInterface
{
	/// <summary>
	/// Gives the buttons of the message boxes the installer shows (OK, Cancel, Yes, No) its own texts while it is
	/// registered: a window hook on the UI thread renames the buttons when a message box opens.
	/// </summary>
	public static class MessageBoxManager
	{
		private const int WH_CALLWNDPROCRET = 12;
		private const int WM_INITDIALOG = 0x0110;
		private const int IDOK = 1;
		private const int IDCANCEL = 2;
		private const int IDYES = 6;
		private const int IDNO = 7;

		// Held in fields so the delegates handed to Windows are not collected.
		private static readonly HookProc Hook = OnWindowMessage;
		private static readonly EnumChildProc RenameButton = OnChildWindow;
		private static IntPtr _hook;

		/// <summary>Text of the OK button.</summary>
		public static string OK { get; set; } = "&OK";

		/// <summary>Text of the Cancel button.</summary>
		public static string Cancel { get; set; } = "&Cancel";

		/// <summary>Text of the Yes button.</summary>
		public static string Yes { get; set; } = "&Yes";

		/// <summary>Text of the No button.</summary>
		public static string No { get; set; } = "&No";

		/// <summary>
		/// Starts renaming the buttons of message boxes shown on the UI thread.
		/// </summary>
		public static void Register()
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				if (_hook == IntPtr.Zero)
				{
					_hook = SetWindowsHookEx(WH_CALLWNDPROCRET, Hook, IntPtr.Zero, GetCurrentThreadId());
				}
			});
		}

		/// <summary>
		/// Stops renaming, so message boxes show the default texts again.
		/// </summary>
		public static void Unregister()
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				if (_hook != IntPtr.Zero)
				{
					UnhookWindowsHookEx(_hook);
					_hook = IntPtr.Zero;
				}
			});
		}

		private static IntPtr OnWindowMessage(int code, IntPtr wParam, IntPtr lParam)
		{
			if (code >= 0)
			{
				var message = Marshal.PtrToStructure<CwpRetStruct>(lParam);
				var className = new StringBuilder(10);
				// "#32770" is the window class of dialogs, message boxes included.
				if (message.Message == WM_INITDIALOG && GetClassName(message.Hwnd, className, className.Capacity) > 0 && className.ToString() == "#32770")
				{
					EnumChildWindows(message.Hwnd, RenameButton, IntPtr.Zero);
				}
			}

			return CallNextHookEx(_hook, code, wParam, lParam);
		}

		private static bool OnChildWindow(IntPtr hwnd, IntPtr lParam)
		{
			string text = GetDlgCtrlID(hwnd) switch
			{
				IDOK => OK,
				IDCANCEL => Cancel,
				IDYES => Yes,
				IDNO => No,
				_ => null
			};
			if (text != null)
			{
				SetWindowText(hwnd, text);
			}

			return true;
		}

		private delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

		private delegate bool EnumChildProc(IntPtr hwnd, IntPtr lParam);

		[StructLayout(LayoutKind.Sequential)]
		private struct CwpRetStruct
		{
			public IntPtr Result;
			public IntPtr LParam;
			public IntPtr WParam;
			public uint Message;
			public IntPtr Hwnd;
		}

		[DllImport("user32.dll")]
		private static extern IntPtr SetWindowsHookEx(int hookType, HookProc hook, IntPtr module, int threadId);

		[DllImport("user32.dll")]
		private static extern bool UnhookWindowsHookEx(IntPtr hook);

		[DllImport("user32.dll")]
		private static extern IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam);

		[DllImport("kernel32.dll")]
		private static extern int GetCurrentThreadId();

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern int GetClassName(IntPtr hwnd, StringBuilder className, int maxCount);

		[DllImport("user32.dll")]
		private static extern bool EnumChildWindows(IntPtr parent, EnumChildProc callback, IntPtr lParam);

		[DllImport("user32.dll")]
		private static extern int GetDlgCtrlID(IntPtr hwnd);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern bool SetWindowText(IntPtr hwnd, string text);
	}
}
