/*
 * Collects the distinct Guid identifiers of image values held in answers whose key type is Image.
 * IterateValues passes each value to the callback, and the hash set removes duplicate identifiers.
 */
namespace EvmeDex.Core.InterviewService.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EvmeDex.Platform.Answers;
    using EvmeDex.Platform.Logging;

    public static class AnswerCollectionImageExtension
    {
        public static HashSet<Guid> GetImageIdentifiers(this AnswerCollection answerCollection)
        {
            HashSet<Guid> imageIdentifiers = new HashSet<Guid>();
            foreach (Answer ans in answerCollection.Where(a => a.Key.ValueType == ValType.Image).Select(a => a.Value))
            {
                ans.IterateValues(
                    (string name, ValType ansType, string pathString, Value value) =>
                    {
                        // Only ImageValue instances contribute. Any other value passed to the
                        // callback is ignored.
                        if (value is ImageValue image)
                        {
                            imageIdentifiers.Add(image.Value);
                        }
                    });
            }

            return imageIdentifiers;
        }
    }
}
