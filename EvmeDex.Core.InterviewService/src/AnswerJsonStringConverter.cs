/*
 * Converts between a JSON array of objects and an IEnumerable<string> holding each object's JSON
 * text. Reading only works on the "Answers" property, and each object becomes one string. Writing
 * emits each string unescaped inside an array.
 */
namespace EvmeDex.Core.InterviewService
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Newtonsoft.Json.Linq;

    public class AnswerJsonStringConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IEnumerable<string>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (objectType != typeof(IEnumerable<string>))
            {
                throw new InvalidOperationException();
            }

            // Reader.Path is the path of the current token, so this accepts only a top-level
            // "Answers" property and throws for the same type anywhere else.
            if (reader.Path != "Answers")
            {
                throw new InvalidOperationException();
            }

            List<string> list = new List<string>();

            // Any token other than an array start, such as null, yields an empty list rather than
            // null.
            if (reader.TokenType == JsonToken.StartArray)
            {
                while (reader.Read())
                {
                    if (reader.TokenType == JsonToken.StartObject)
                    {
                        // JObject.Load consumes the whole object, leaving the reader on its
                        // closing brace. The next Read therefore moves past it, and tokens that
                        // are not objects are skipped.
                        list.Add(JObject.Load(reader).ToString());
                    }
                    else if (reader.TokenType == JsonToken.EndArray)
                    {
                        break;
                    }
                }
            }

            return list;
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            IEnumerable<string> content = value as IEnumerable<string>;
            if (content == null)
            {
                writer.WriteNull();
            }
            else
            {
                writer.WriteStartArray();
                foreach (string json in content)
                {
                    // WriteRawValue does no escaping or quoting, so each string must already be a
                    // complete JSON value, or the output array is malformed.
                    writer.WriteRawValue(json);
                }
                writer.WriteEndArray();
            }
        }
    }
}
