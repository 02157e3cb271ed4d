/*
 * Base for converters that read T or any subtype. ReadJson loads the whole JSON object, lets the
 * subclass's Create build the instance from the target type and the loaded content, and then
 * Populate fills that instance's properties from the same content.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalveZo.Common.JSON
{
	public abstract class CustomJsonConverter<T> : JsonConverter
	{
		protected abstract T Create(Type objectType, JObject jsonObject);

		public override bool CanConvert(Type objectType)
		{
			return typeof(T).IsAssignableFrom(objectType);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JObject jObject = JObject.Load(reader);

			T target = Create(objectType, jObject);

			serializer.Populate(jObject.CreateReader(), target);

			return target;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotImplementedException();
		}
	}
}
