using System.Text.Json;
using System.Text.Json.Serialization;

namespace ObtaTro.Utils;

/// <summary>
/// Maps JSON null to "" when reading and a null string to "" when writing, so string properties
/// handled by this converter never come out null.
/// </summary>
public class NullEmptyStringConverter : JsonConverter<string>
{
    /// <summary>
    /// Without this override, System.Text.Json would not call the converter for null tokens or null
    /// values, and the null-to-empty mapping would not apply.
    /// </summary>
    public override bool HandleNull => true;

    public override string Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.GetString() == null)
        {
            return string.Empty;
        }
        return reader.GetString();
    }

    public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
    {
        if (value == null)
        {
            writer.WriteStringValue("");
            return;
        }
        writer.WriteStringValue(value);
    }
}
