using System;
using EvmeDex.Platform.Answers;
using Newtonsoft.Json;

namespace EvmeDex.Core.InterviewService.Models
{
    public static partial class AnswerCollectionEmitJsonExtension
    {
        /// <summary>
        /// A list answer becomes a JSON array with one element per item, each written by writeItem; an item that is
        /// not of the list's item type (such as an unanswered one) is written as null.
        /// </summary>
        private static void WriteJsonListValue<T>(JsonWriter writer, ListValue list, Action<JsonWriter, T> writeItem) where T : Value
        {
            writer.WriteStartArray();
            foreach (Value item in list)
            {
                if (item is T typedItem)
                    writeItem(writer, typedItem);
                else
                    writer.WriteNull();
            }
            writer.WriteEndArray();
        }
    }
}
