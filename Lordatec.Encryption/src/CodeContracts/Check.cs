/*
 * Guard helpers that throw a matching exception when a check fails: ArgumentException,
 * ArgumentOutOfRangeException with a formatted message, ObjectDisposedException or
 * InvalidOperationException. The DoesNotReturnIf attributes let nullable analysis treat the
 * checked condition as holding afterwards.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lordatec.Encryption.CodeContracts
{
	public class Check
	{
		public static void Argument([DoesNotReturnIf(false)] bool condition, string message)
		{
			if (!condition)
				throw new ArgumentException(message);
		}

		public static void ArgumentRange([DoesNotReturnIf(false)] bool condition, string message, params object[] messageArgs)
		{
			if (!condition)
				throw new ArgumentOutOfRangeException(string.Format(message, messageArgs));
		}

		/// <summary>
		/// The flag is inverted here: true throws, and the exception is named by the object's
		/// ToString.
		/// </summary>
		public static void NotDisposed([DoesNotReturnIf(true)] bool disposed, object self)
		{
			if (disposed)
				throw new ObjectDisposedException(self.ToString());
		}

		public static void State([DoesNotReturnIf(false)] bool condition, string message)
		{
			if (!condition)
				throw new InvalidOperationException(message);
		}
	}
}
