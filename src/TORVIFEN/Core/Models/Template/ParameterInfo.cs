using System.Collections.Generic;
using Newtonsoft.Json;
using TORVIFEN.ViewModels;

namespace TORVIFEN.Core.Models.Template;

/// <summary>
/// Параметр, который должно опрашивать устройство.
/// Представляет из себя таблицу алгоритмов, задаваемых в конфигурационном файле устройства в ключе алгоритмов.
/// </summary>
public class ParameterInfo
{
    /// <summary>
    /// ParamId is set only here and has no setter, so it cannot change after the object exists; all
    /// the JSON-mapped members below are settable.
    /// </summary>
    public ParameterInfo(string paramId)
    {
        ParamId = paramId;
    }
    /// <summary>
    /// View модель параметра, необходимая для отображения параметра на UI.
    /// Не является частью конфигурационного файла, служит для удобства биндинга
    /// </summary>
    public ParameterViewModel ParamViewModel { get; set; }
    /// <summary>
    /// Id параметра
    /// </summary>
    public string ParamId { get; }
    /// <summary>
    /// X.Y.fit
    /// </summary>
    [JsonProperty("code")]
    public string Code { get; set; }
    /// <summary>
    /// Адрес регистра
    /// </summary>
    [JsonProperty("address")]
    public string Address { get; set; }
    /// <summary>
    /// Формат данных
    /// </summary>
    [JsonProperty("format")]
    public long Format { get; set; }
    /// <summary>
    /// Функция чтения
    /// </summary>
    [JsonProperty("read_function")]
    public long Function { get; set; }
    /// <summary>
    /// Формат данных регистра
    /// </summary>
    [JsonProperty("modbus_format")]
    public long ModbusFormat { get; set; }
    /// <summary>
    /// Младший байт регистра первый
    /// </summary>
    [JsonProperty("register_least_byte_first")]
    public bool RegisterLeastByteFirst { get; set; }
    /// <summary>
    /// Первый регистр наименьший
    /// </summary>
    [JsonProperty("least_register_first")]
    public bool LeastRegisterFirst { get; set; }
    /// <summary>
    /// Функция записи
    /// </summary>
    [JsonProperty("write_function")]
    public long? WriteFunction { get; set; }
    /// <summary>
    /// id категории параметра
    /// </summary>
    [JsonProperty("category_id")]
    public long CategoryId { get; set; }
    /// <summary>
    /// Имя параметра на разных языках
    /// </summary>
    [JsonProperty("name")]
    public Dictionary<string, string> Name { get; set; }
    /// <summary>
    /// Тэг параметра
    /// </summary>
    [JsonProperty("tag")]
    public string Tag { get; set; }
    /// <summary>
    /// Формат данных устройства
    /// </summary>
    [JsonProperty("device_format")]
    public string? DeviceDataFormat { get; set; }
    /// <summary>
    /// Точность округления
    /// </summary>
    [JsonProperty("precision")]
    public int Precision { get; set; }
    /// <summary>
    /// Множитель
    /// </summary>
    [JsonProperty("multiplier")]
    public double Multiplier { get; set; }
    /// <summary>
    /// Битовая маска разрешена
    /// </summary>
    [JsonProperty("bitmask_enabled")]
    public bool BitmaskEnable { get; set; }
    /// <summary>
    /// Битовая маска
    /// </summary>
    [JsonProperty("bitmask_value")]
    public ushort BitmaskPosition { get; set; }
}
/// <summary>
/// Converter for integers stored in JSON as strings: "15" reads as 15L, and 15L writes back as
/// "15".
/// </summary>
internal class ParseStringConverter : JsonConverter
{
    /// <summary>
    /// Applies to both long and long?, so one instance also serves optional fields.
    /// </summary>
    public override bool CanConvert(System.Type t) => t == typeof(long) || t == typeof(long?);

    public override object ReadJson(JsonReader reader, System.Type t, object existingValue, JsonSerializer serializer)
    {
        // A JSON null yields null instead of an exception; only a nullable target can hold that
        // result.
        if (reader.TokenType == JsonToken.Null) return null;
        var value = serializer.Deserialize<string>(reader);
        // Any text that long.TryParse rejects, such as "1.5" or "abc", ends the read with an
        // exception.
        if (long.TryParse(value, out var l))
        {
            return l;
        }
        throw new System.Exception("Cannot unmarshal type long");
    }

    public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
    {
        // A null value is written as a JSON null, not as a quoted string.
        if (untypedValue == null)
        {
            serializer.Serialize(writer, null);
            return;
        }
        // The cast expects a boxed long; a boxed value of another numeric type throws
        // InvalidCastException.
        var value = (long)untypedValue;
        serializer.Serialize(writer, value.ToString());
        return;
    }

    public static readonly ParseStringConverter Singleton = new ParseStringConverter();
}
