namespace Lordatec.Encryption;

    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Lordatec.Encryption.KeyFile.KeyFileJson))]
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptions(WriteIndented = true)]
    internal partial class AotJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
