/*
 * Repairs image alt text in HTML produced by the Word-to-HTML conversion. The input stream is
 * parsed with HtmlAgilityPack. Each img that sits alone inside a div with a title gets that title
 * as its alt attribute, and the result is written to a new stream. A selector finds candidate
 * images, a predicate filters them, and the fixer moves the attribute and returns a change count
 * that feeds the timing log.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using EvmeDex.Core.PostProcessor.Exceptions;
using EvmeDex.Platform.Logging;
using HtmlAgilityPack;

namespace EvmeDex.Core.PostProcessor
{
    public static class A11yHtmlPostProcessor
    {
        /// <summary>
        /// The input is rewound first because a stream that was just written to sits at its end.
        /// The returned stream is new, starts at position zero, and belongs to the caller, who must
        /// dispose it.
        /// </summary>
        public static MemoryStream PostProcessHtml(MemoryStream htmlStream)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            var changesMade = 0;
            var returnStream = new MemoryStream();

            try
            {
                htmlStream.Position = 0;
                var htmlDoc = new HtmlDocument();
                htmlDoc.Load(htmlStream, Encoding.UTF8);

                // Only add additional handlers after they've been tested not to break current passing a11y scenarios.
                changesMade += FixAltTagsBrokenByAsposeConverter(htmlDoc);
                htmlDoc.Save(returnStream);

                returnStream.Position = 0;
                return returnStream;
            }
            catch (Exception e)
            {
                // The output stream is disposed here because the caller never receives it on
                // failure; the original exception becomes the inner exception.
                returnStream.Dispose();
                Logger.Log.Exception(e);
                throw new A11yPostProcessorException("Failed to apply PostProcessing to html", e);
            }
            finally
            {
                stopwatch.Stop();
                // Ticks divided by Stopwatch.Frequency give seconds, and times 1000 give
                // milliseconds: 25,000,000 ticks at a frequency of 10,000,000 logs 2500 ms.
                Logger.Log.Verbose(SubSystem.A11yPostProcessor, "PostProcessHtml made {ChangesMade} changes and took {ElapsedMilliSeconds} ms",
                    changesMade, stopwatch.ElapsedTicks / (double)Stopwatch.Frequency * 1000);
            }
        }

        private static int FixAltTagsBrokenByAsposeConverter(HtmlDocument htmlDoc)
        {
            // SelectNodes returns null when nothing matches, so the null-conditional leaves
            // imgTags null and the method returns 0; ToList fixes the matches before the loop
            // edits attributes.
            var imgTags = htmlDoc.DocumentNode.SelectNodes("//div/img")?
                .Where(ImageAltTagBrokenByAspose).ToList();

            if (imgTags != null)
            {
                foreach (var imageNode in imgTags)
                {
                    var parentNode = imageNode.ParentNode;
                    var titleValue = parentNode.GetAttributeValue("title", string.Empty);

                    // Turns <div title="Chart"><img src="a.png"></div> into <div><img src="a.png"
                    // alt="Chart"></div>. Removing the title means a second pass over the same
                    // HTML no longer matches this image.
                    imageNode.SetAttributeValue("alt", titleValue);
                    parentNode.Attributes.Remove("title");

                    Logger.Log.Error(SubSystem.A11yPostProcessor, "Updating for title " + titleValue);
                }

                return imgTags.Count();
            }

            return 0;
        }

        private static bool ImageAltTagBrokenByAspose(HtmlNode imageNode)
        {
            // This may be different between different versions of aspose, we can adjust as needed during the upgrade.
            var parentNode = imageNode.ParentNode;

            var titleValue = parentNode.GetAttributeValue("title", string.Empty);

            // An alt attribute with an empty value still counts as present, so such images are
            // left alone.
            var missingAltValue = imageNode.GetAttributeValue("alt", null) == null;
            // Only the presence of a title is tested; an empty title passes and produces an empty
            // alt.
            var hasMatchingTitleValue = parentNode.GetAttributeValue("title", null) != null;
            // ChildNodes includes text nodes, so whitespace between the div tag and the img raises
            // the count above one and the image is skipped.
            var isTheOnlyChildInParent = parentNode.ChildNodes.Count == 1;

            Logger.Log.Error(SubSystem.A11yPostProcessor, $"Parent Title {titleValue} // Processing: {missingAltValue} - {hasMatchingTitleValue} - {isTheOnlyChildInParent}");

            return missingAltValue && hasMatchingTitleValue && isTheOnlyChildInParent;
        }
    }
}
