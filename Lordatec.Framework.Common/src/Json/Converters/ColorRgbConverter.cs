/*
 * Converts ColorRgb values, nullable or not, to and from a JSON array of three numbers in red,
 * green, blue order, and writes JSON null for a null value.
 */
using Newtonsoft.Json;

namespace Lordatec.Framework.Common.Json.Converters;

/// <summary>
/// Serializes and deserializes RGB colors.
/// </summary>
public class ColorRgbConverter : JsonConverter
{
	/// <inheritdoc />
	public override bool CanConvert(Type objectType)
	{
		return typeof(ColorRgb) == objectType || typeof(ColorRgb?) == objectType;
	}

	/// <inheritdoc />
	public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
	{
		if (value == null)
		{
			writer.WriteNull();
		}
		else
		{
			// serialize as array
			var rgb = (ColorRgb)value;
			serializer.Serialize(writer, new[] {rgb.Red, rgb.Green, rgb.Blue, });
		}
	}

	/// <inheritdoc />
	public override object? ReadJson(JsonReader reader, Type? objectType, object? existingValue,
		JsonSerializer serializer)
	{
		var values = serializer.Deserialize<double[]>(reader);
		if (values == null)
			return null;

		// A JSON null gives a null result; otherwise the first three elements are used, extra
		// elements are ignored, and fewer than three make the indexing throw.
		return new ColorRgb(values[0], values[1], values[2]);
	}
}
