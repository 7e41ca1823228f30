namespace EvmeDex.Core.InterviewService.Models
{
	using System;
	using EvmeDex.Platform.Answers;
	using Newtonsoft.Json;

	public static partial class AnswerCollectionEmitJsonExtension
	{
		/// <summary>
		/// A list answer goes out as a JSON array of its items, each written by writeItem.
		/// </summary>
		private static void WriteJsonListValue<T>(JsonWriter writer, ListValue listValue, Action<JsonWriter, T> writeItem) where T : Value
		{
			writer.WriteStartArray();
			foreach (Value item in listValue)
			{
				writeItem(writer, (T)item);
			}
			writer.WriteEndArray();
		}
	}
}
