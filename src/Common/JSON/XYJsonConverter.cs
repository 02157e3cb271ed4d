/*
 * Writes an XY as one "X,Y" string in invariant culture, so the decimal separator is always a
 * point and the comma stays free to split the two values; (1.5, -2) becomes "1.5,-2". Reading
 * splits on the comma and parses both parts, a part that fails to parse becomes 0, and input with
 * no comma throws IndexOutOfRangeException.
 */
using Newtonsoft.Json;
using RalveZo.Common.Structs;
using System;
using System.Globalization;

namespace RalveZo.Common.JSON
{
    public class XYJsonConverter : JsonConverter<XY>
    {
        public override void WriteJson(JsonWriter writer, XY value, JsonSerializer serializer)
        {
            string jsonString = FormattableString.Invariant($"{value.X},{value.Y}");
            writer.WriteValue(jsonString);
        }

        public override XY ReadJson(JsonReader reader, Type objectType, XY existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var commaDelimitedValue = ((string)reader.Value).Split(',');
            var xValueString = commaDelimitedValue[0];
            var yValueString = commaDelimitedValue[1];

            double.TryParse(xValueString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var xValueResult);
            double.TryParse(yValueString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var yValueResult);

            
            return new XY(xValueResult, yValueResult);
        }
    }
}
