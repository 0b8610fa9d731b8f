using System.Threading;
using Lordatec.Framework.Common.Serialization;
using Newtonsoft.Json;

namespace Lordatec.Framework.Common.Json;

/// <summary>
/// Sets properties of the current <see cref="JsonSerializer" />.
/// </summary>
public struct SerializationOptionsScope: IDisposable
{
	#region Static
	/// <summary>
	/// Each thread starts with its own default options, so a scope opened on one thread never
	/// affects another.
	/// </summary>
	private static readonly ThreadLocal<SerializationOptions> OptionsPerThread = new(()=>new SerializationOptions(false, default(Case), null));

	/// <summary>
	/// Current <see cref="SerializationOptions"/>
	/// </summary>
	public static SerializationOptions Current
	{
		get => OptionsPerThread.Value ?? new SerializationOptions(false, default(Case), null);
		private set
		{
			Check.ArgumentNotNull(value);
			OptionsPerThread.Value = value;
		}
	}

	#endregion

	#region Configure Scope

	private readonly SerializationOptions? _previousOptions;

	/// <summary>
	/// Sets the current options within the given scope.
	/// </summary>
	/// <param name="options"></param>
	/// <param name="serializer"></param>
	public SerializationOptionsScope(SerializationOptions options, JsonSerializer serializer)
	{
		Check.ArgumentNotNull(options);
		Check.ArgumentNotNull(serializer);

		// The previous options and formatting are saved first so Dispose restores them and nested
		// scopes unwind in order.
		_previousOptions = Current;

		// configure
		_serializer = serializer;
		_previousFormatting = serializer.Formatting;
		_serializer.Formatting = options.Indented ? Formatting.Indented : Formatting.None;

		Current = options;
	}

	private readonly Formatting _previousFormatting;

	private readonly JsonSerializer _serializer;

	public void Dispose()
	{
		// reset previous values
		_serializer.Formatting = _previousFormatting;
		// Calling Dispose on a default struct leaves _serializer and _previousOptions null and
		// throws.
		Current = _previousOptions;
	}
	#endregion
}
