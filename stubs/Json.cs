// Stand-in for the JSON helper (Procurios-style JSON.JsonEncode/JsonDecode), plain: hands on to LitJson's
// reader and writer. Objects decode to Hashtable, arrays to ArrayList, numbers to double; invalid JSON
// decodes to null.
using System;
using System.Collections;
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;
using LitJson;

public class JSON
{
    public static object JsonDecode(string json)
    {
        if (string.IsNullOrEmpty(json))
            return null;
        try
        {
            var reader = new JsonReader(json);
            if (!reader.Read())
                return null;
            object value = Read(reader);
            // A decode that leaves text after the first value gives null here, while Procurios's
            // JsonDecode reads only the first value and ignores whatever follows it.
            return reader.Read() ? null : value;
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static string JsonEncode(object json)
    {
        var writer = new JsonWriter();
        Write(writer, json);
        return writer.ToString();
    }

    static object Read(JsonReader reader)
    {
        switch (reader.Token)
        {
            case JsonToken.ObjectStart:
                var table = new Hashtable();
                while (reader.Read() && reader.Token == JsonToken.PropertyName)
                {
                    string key = (string)reader.Value;
                    reader.Read();
                    table[key] = Read(reader);
                }
                return table;
            case JsonToken.ArrayStart:
                var list = new ArrayList();
                while (reader.Read() && reader.Token != JsonToken.ArrayEnd)
                    list.Add(Read(reader));
                return list;
            case JsonToken.String:
            case JsonToken.Boolean:
                return reader.Value;
            case JsonToken.Null:
                return null;
            default:
                return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
        }
    }

    static void Write(JsonWriter writer, object value)
    {
        if (value is ObscuredInt) value = (int)(ObscuredInt)value;
        else if (value is ObscuredFloat) value = (float)(ObscuredFloat)value;
        else if (value is ObscuredBool) value = (bool)(ObscuredBool)value;

        // Any type not matched below, enums included, is written as its ToString text, while
        // Procurios's JsonEncode gives null for the whole text when a value cannot be serialized.
        if (value == null) writer.Write((string)null);
        else if (value is string || value is ObscuredString || value is char) writer.Write(value.ToString());
        else if (value is bool) writer.Write((bool)value);
        else if (value is IDictionary)
        {
            writer.WriteObjectStart();
            foreach (DictionaryEntry entry in (IDictionary)value)
            {
                writer.WritePropertyName(entry.Key.ToString());
                Write(writer, entry.Value);
            }
            writer.WriteObjectEnd();
        }
        else if (value is IEnumerable)
        {
            writer.WriteArrayStart();
            foreach (object item in (IEnumerable)value)
                Write(writer, item);
            writer.WriteArrayEnd();
        }
        else if (value is float || value is double)
        {
            // A float goes by its shortest text (0.1f stays 0.1); whole numbers print without ".0".
            double number = value is float
                ? double.Parse(((float)value).ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture)
                : (double)value;
            if (number == Math.Floor(number) && Math.Abs(number) < 1e15) writer.Write((long)number);
            else writer.Write(number);
        }
        else if (value is decimal) writer.Write((decimal)value);
        else if (value is ulong) writer.Write((ulong)value);
        else if (value is IConvertible && !(value is Enum)) writer.Write(Convert.ToInt64(value, CultureInfo.InvariantCulture));
        else writer.Write(value.ToString());
    }
}
