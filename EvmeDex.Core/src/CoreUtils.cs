using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using HtmlAgilityPack;

namespace EvmeDex.Core;

/// <summary>File helpers of the core: MIME types of files, and HTML whose images are carried inline or as MIME parts.</summary>
public static class CoreUtils
{
  private static readonly Dictionary<string, string> PreferredExtensions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
  {
    { "image/jpeg", "jpg" }, { "image/png", "png" }, { "image/gif", "gif" }, { "image/bmp", "bmp" }, { "image/tiff", "tif" },
    { "image/svg+xml", "svg" }, { "image/x-icon", "ico" }, { "image/webp", "webp" }
  };

  /// <summary>The MIME type of a file from its extension; with <paramref name="checkContent"/>, an image's type is read from its first bytes when the extension says nothing.</summary>
  public static string GetMimeType(string filePath, bool checkContent)
  {
    var mimeType = MimeTypes.GetMimeType(filePath);
    if (checkContent && mimeType == "application/octet-stream" && File.Exists(filePath))
    {
      var head = new byte[8];
      int read;
      using (var stream = File.OpenRead(filePath)) read = stream.Read(head, 0, head.Length);
      if (read >= 3 && head[0] == 0xFF && head[1] == 0xD8 && head[2] == 0xFF) return "image/jpeg";
      if (read >= 8 && head[0] == 0x89 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G') return "image/png";
      if (read >= 3 && head[0] == 'G' && head[1] == 'I' && head[2] == 'F') return "image/gif";
      if (read >= 2 && head[0] == 'B' && head[1] == 'M') return "image/bmp";
    }
    return mimeType;
  }

  /// <summary>The file extension (without the dot) usually given to files of a MIME type.</summary>
  public static string GetPreferredFileExtension(string mimeType)
  {
    if (mimeType != null && PreferredExtensions.TryGetValue(mimeType, out var extension)) return extension;
    var slash = mimeType?.IndexOf('/') ?? -1;
    return slash >= 0 ? mimeType.Substring(slash + 1) : "bin";
  }

  /// <summary>Reads an HTML file and puts each local image it refers to into the page as a data URI.</summary>
  public static string EmbedImagesInURIs(string htmlFilePath)
  {
    var document = LoadHtml(htmlFilePath);
    foreach (var (node, path) in LocalImages(document, htmlFilePath))
    {
      node.SetAttributeValue("src", $"data:{GetMimeType(path, true)};base64,{Convert.ToBase64String(File.ReadAllBytes(path))}");
    }
    return document.DocumentNode.OuterHtml;
  }

  /// <summary>Reads an HTML file and makes a multipart/related MIME document (MHTML) of it and the local images it refers to.</summary>
  public static string HtmlToMultiPartMime(string htmlFilePath)
  {
    var document = LoadHtml(htmlFilePath);
    var boundary = "----=_NextPart_" + Guid.NewGuid().ToString("N");
    var parts = new List<(string location, string mimeType, byte[] content)>();
    foreach (var (node, path) in LocalImages(document, htmlFilePath))
    {
      var location = "file:///" + Path.GetFileName(path);
      if (parts.All(p => p.location != location)) parts.Add((location, GetMimeType(path, true), File.ReadAllBytes(path)));
      node.SetAttributeValue("src", location);
    }

    var mime = new StringBuilder();
    mime.Append("MIME-Version: 1.0\r\n");
    mime.Append($"Content-Type: multipart/related; boundary=\"{boundary}\"; type=\"text/html\"\r\n\r\n");
    mime.Append($"--{boundary}\r\nContent-Type: text/html; charset=\"utf-8\"\r\nContent-Transfer-Encoding: base64\r\n\r\n");
    mime.Append(ToBase64Lines(Encoding.UTF8.GetBytes(document.DocumentNode.OuterHtml)));
    foreach (var (location, mimeType, content) in parts)
    {
      mime.Append($"--{boundary}\r\nContent-Type: {mimeType}\r\nContent-Transfer-Encoding: base64\r\nContent-Location: {location}\r\n\r\n");
      mime.Append(ToBase64Lines(content));
    }
    mime.Append($"--{boundary}--\r\n");
    return mime.ToString();
  }

  private static HtmlDocument LoadHtml(string htmlFilePath)
  {
    var document = new HtmlDocument();
    document.Load(htmlFilePath, Encoding.UTF8);
    return document;
  }

  private static IEnumerable<(HtmlNode node, string path)> LocalImages(HtmlDocument document, string htmlFilePath)
  {
    var folder = Path.GetDirectoryName(Path.GetFullPath(htmlFilePath));
    var images = document.DocumentNode.SelectNodes("//img[@src]");
    if (images == null) yield break;
    foreach (var image in images.ToList())
    {
      var src = HttpUtility.UrlDecode(image.GetAttributeValue("src", string.Empty));
      if (src.Length == 0 || src.StartsWith("data:", StringComparison.OrdinalIgnoreCase) || Uri.IsWellFormedUriString(src, UriKind.Absolute)) continue;
      var path = Path.GetFullPath(Path.Combine(folder, src.Replace('/', Path.DirectorySeparatorChar)));
      if (File.Exists(path)) yield return (image, path);
    }
  }

  private static string ToBase64Lines(byte[] content)
  {
    var text = Convert.ToBase64String(content);
    var lines = new StringBuilder();
    for (var i = 0; i < text.Length; i += 76) lines.Append(text, i, Math.Min(76, text.Length - i)).Append("\r\n");
    return lines.ToString();
  }
}
