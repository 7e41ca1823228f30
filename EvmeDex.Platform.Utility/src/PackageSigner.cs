using System;
using System.Collections.Generic;
using EvmeDex.Platform.Logging;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Utility
{
  public static class PackageSigner
  {
    private const int BufferSize = 8192;

    /// <summary>
    /// Generate a signature for the supplied files, based on a sorted
    /// set of the individual files' contents.
    /// </summary>
    /// <param name="filePaths">Full file paths to be analyzed for the signature.</param>
    /// <param name="cancellation">Supports async cancellation.</param>
    /// <returns>Base64-encoded string encoded signature.</returns>
    public static Task<string> GenerateSignatureAsync(IEnumerable<string> filePaths, CancellationToken cancellation)
    {
      return GenerateSignatureInternalAsync(filePaths, cancellation);
    }

    /// <summary>
    /// Generate a signature for the supplied files, based on a sorted
    /// set of the individual files' contents.
    /// </summary>
    /// <param name="filePaths">File paths to be analyzed for the signature.</param>
    private static Task<string> GenerateSignatureInternalAsync(IEnumerable<string> filePaths, CancellationToken cancellation, StringBuilder fileStatus = null)
    {
      return GenerateSignatureInternalAsync(filePaths, cancellation, fp => new FileStream(fp, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize, true), fileStatus);
    }

    /// <summary>
    /// Generate a signature for the supplied files, based on a sorted
    /// set of the individual files' contents.
    /// </summary>
    /// <param name="filePaths">Full file paths to be analyzed for the signature.</param>
    /// <param name="cancellation">Supports async cancellation.</param>
    /// <param name="openStream">Stream supplier delegate, called on each supplied file path.</param>
    /// <returns>Base64-encoded string encoded signature.</returns>
    public static Task<string> GenerateSignatureAsync(IEnumerable<string> filePaths, CancellationToken cancellation, Func<string, Stream> openStream)
    {
      return GenerateSignatureInternalAsync(filePaths, cancellation, openStream);
    }

    /// <summary>
    /// Generate a signature for the supplied files, based on a sorted
    /// set of the individual files' contents, together with a status listing of each file signed.
    /// </summary>
    /// <param name="filePaths">File paths to be analyzed for the signature.</param>
    public async static Task<Tuple<string, string>> GenerateSignatureAndStatusAsync(IEnumerable<string> filePaths, CancellationToken cancellation)
    {
      StringBuilder fileStatus = new StringBuilder();
      // The await completes before fileStatus.ToString() runs, since arguments are evaluated left
      // to right, so the status lists every file.
      return Tuple.Create(await GenerateSignatureInternalAsync(filePaths, cancellation, fileStatus), fileStatus.ToString());
    }

    /// <summary>
    /// Generate a signature for the supplied files, based on a sorted
    /// set of the individual files' contents, together with a status listing of each file signed.
    /// </summary>
    /// <param name="filePaths">Full file paths to be analyzed for the signature.</param>
    /// <param name="cancellation">Supports async cancellation.</param>
    /// <param name="openStream">Stream supplier delegate, called on each supplied file path.</param>
    public async static Task<Tuple<string, string>> GenerateSignatureAndStatusAsync(IEnumerable<string> filePaths, CancellationToken cancellation, Func<string, Stream> openStream)
    {
      StringBuilder fileStatus = new StringBuilder();
      return Tuple.Create(await GenerateSignatureInternalAsync(filePaths, cancellation, openStream, fileStatus), fileStatus.ToString());
    }

    private static async Task<string> GenerateSignatureInternalAsync(IEnumerable<string> filePaths, CancellationToken cancellation, Func<string, Stream> openStream, StringBuilder fileStatus = null)
    {
      byte[] key = Encoding.ASCII.GetBytes("PACKAGE_SIGNING_KEY_PLACEHOLDER");

      using (var hmac = new HMACSHA1(key))
      {
        byte[] buffer = new byte[BufferSize];

        // Loop over the files in file name order, case-insensitive
        var filesSorted = filePaths.OrderBy(f => 
                f.Contains('\\') ? f.Split('\\').Last() : f,
                StringComparer.OrdinalIgnoreCase);

        // Only file contents feed the HMAC, back to back. Names and lengths are not hashed, and an
        // empty list signs empty input.
        foreach (var filePath in filesSorted)
        {
          try
          {
            // Cancellation is checked before each file and is also passed to every read.
            cancellation.ThrowIfCancellationRequested();
            fileStatus?.Append("\t" + Path.GetFileName(filePath));

            using (var stream = openStream(filePath))
            {
              // stream.Length needs a seekable stream, so a supplied openStream must return one.
              Logger.Log.Verbose(SubSystem.TemplatePackaging, "Signing file {file}, length is {length}", filePath, stream.Length);
              // Each status line is a tab, the file name, a tab and the length.
              fileStatus?.AppendLine($"\t{stream.Length}");

              int bytesRead = 0;
              while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, cancellation).ConfigureAwait(false)) > 0)
              {
                hmac.TransformBlock(buffer, 0, bytesRead, buffer, 0);
              }
            }
          }
          catch (Exception e)
          {
            // The path is attached to the exception's Data, and the bare throw keeps the original
            // stack trace.
            e.Data.Add("filePath", filePath);
            throw;
          }
        }

        // A zero-length final block completes the hash, and hmac.Hash is only available after it.
        hmac.TransformFinalBlock(buffer, 0, 0);
        return Convert.ToBase64String(hmac.Hash);
      }
    }
  }
}
