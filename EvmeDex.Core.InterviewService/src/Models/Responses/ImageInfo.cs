/*
 * Pairs an image's Guid with its full-size and thumbnail URLs.
 */
using System;
using System.Web;

namespace EvmeDex.Core.InterviewService.Models.Responses
{
    public class ImageInfo
    {
        public Guid Id { get; set; }
        public string Url { get; set; }
        public string ThumbnailUrl { get; set; }
    }
}
