/*
 * Parses a short line-based text configuration into an UploadDestination, taking a path, a stream
 * or a TextReader, either synchronously or asynchronously. The path and stream overloads pass
 * their reader to Read(TextReader) or ReadAsync(TextReader). Those two collect five to seven lines
 * with ReadLines or ReadLinesAsync, then choose the Classic or Advance layout from the line count
 * and the fifth line. ReadClassic and ReadAdvance check the fields in order and throw
 * InvalidDataException with a resource message at the first bad field; IsValidUrl is the URL check
 * they share. The class holds no state, so calls are independent.
 */
using EvmeDex.Platform.Utility.Properties;

using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Utility
{
	public static class HdRepoConfigReader
	{
		/// <summary>
		/// The StreamReader is disposed whether parsing succeeds or throws.
		/// </summary>
		public static UploadDestination Read(string path)
		{
			using (StreamReader reader = new StreamReader(path))
			{
				return Read(reader);
			}
		}

		public static async Task<UploadDestination> ReadAsync(string path)
		{
			using (StreamReader reader = new StreamReader(path))
			{
				return await ReadAsync(reader);
			}
		}

		/// <summary>
		/// Disposing the StreamReader also closes the caller's stream, so that stream cannot be
		/// reused after this returns.
		/// </summary>
		public static UploadDestination Read(Stream stream)
		{
			using (StreamReader reader = new StreamReader(stream))
			{
				return Read(reader);
			}
		}

		/// <summary>
		/// Behaves like the synchronous stream overload, including closing the supplied stream when
		/// finished.
		/// </summary>
		public static async Task<UploadDestination> ReadAsync(Stream stream)
		{
			using (StreamReader reader = new StreamReader(stream))
			{
				return await ReadAsync(reader);
			}
		}
		
		// Seven lines, or five lines whose fifth line parses as a bool, describe a Classic
		// upload destination. Anything else is read as an Advance upload destination.
		public static UploadDestination Read(TextReader reader)
		{
			IList<string> lines = ReadLines(reader);

			// Any seven-line input lands here, whatever its fifth line holds; if that line is not
			// "true", ReadClassic ignores lines six and seven.
			if (lines.Count == 7)
            {
				return ReadClassic(lines);
			}

			bool useOldRedirect;

			// A five-line input whose fifth line is "true" goes to ReadClassic, which then throws
			// InvalidConfig because lines six and seven are needed. A six-line input always falls
			// through to ReadAdvance.
			if (lines.Count == 5 && bool.TryParse(lines[4], out useOldRedirect))
			{
				return ReadClassic(lines);
			}

			return ReadAdvance(lines);
		}

		/// <summary>
		/// Mirrors Read(TextReader) step for step, so any change to the layout choice has to be
		/// made in both.
		/// </summary>
		public static async Task<UploadDestination> ReadAsync(TextReader reader)
		{
			IList<string> lines = await ReadLinesAsync(reader);

			if (lines.Count == 7)
            {
				return ReadClassic(lines);
			}

			bool useOldRedirect;

			if (lines.Count == 5 && bool.TryParse(lines[4], out useOldRedirect))
			{
				return ReadClassic(lines);
			}

			return ReadAdvance(lines);

		}

		/// <summary>
		/// Expects these lines in order: name, session URL, upload URL, redirect URL, a bool flag,
		/// and, when the flag is true, an identity server URL and a client id.
		/// </summary>
		private static UploadDestination ReadClassic(IList<string> textLines)
		{
			if (textLines.Count < 5)
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.InvalidConfig);
			}

			string name = textLines[0];

			if (string.IsNullOrEmpty(name))
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.DisplayNameError);
			}

			string sessionUrl = textLines[1];

			if (string.IsNullOrEmpty(sessionUrl))
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.SessionUrlError);
			}

			if (!IsValidUrl(sessionUrl))
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.InvalidSessionUrl);
			}

			if (!sessionUrl.EndsWith("/api/uploads/sessions/"))
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.UnrecognizedSessionUrl);
			}

			sessionUrl = sessionUrl.Substring(0, sessionUrl.Length - "api/uploads/sessions/".Length);

			string uploadUrl = textLines[2];

			if (string.IsNullOrEmpty(uploadUrl))
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.UploadUrlError);
			}

			if (!IsValidUrl(uploadUrl))
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.InvalidUploadUrl);
			}

			if (!uploadUrl.EndsWith("/api/uploads/"))
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.UnrecognizedUploadUri);
			}

			uploadUrl = uploadUrl.Substring(0, uploadUrl.Length - "api/uploads/".Length);

			// Only the trimmed bases are stored, so SessionUrl and UploadUrl always end up equal.
			if (sessionUrl != uploadUrl)
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.MismatchedSessionUploadUri);
			}

			string redirectUrl = textLines[3];

			if (string.IsNullOrEmpty(redirectUrl))
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.UIUrlError);
			}

			if (!IsValidUrl(redirectUrl))
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.InvalidRedirectUrl);
			}

			bool useOldRedirect;

			// The return value is ignored. Text that is not a bool leaves useOldRedirect false,
			// and lines six and seven are then neither checked nor used. bool.TryParse ignores
			// case, so "TRUE" also sets the flag.
			bool.TryParse(textLines[4], out useOldRedirect);

			// Stays empty unless the configuration supplies it.
			var idServer = string.Empty;
			// Stays empty unless the configuration supplies it.
			var clientId = string.Empty;

			if (useOldRedirect)
			{
				// line should be present
				if (textLines.Count < 7)
                {
					throw new InvalidDataException(HdRepoConfigReaderMessages.InvalidConfig);
				}

				idServer = textLines[5];

				if (string.IsNullOrEmpty(idServer))
				{
					throw new InvalidDataException(HdRepoConfigReaderMessages.UserServiceUrlError);
				}

				if (!IsValidUrl(idServer))
				{
					throw new InvalidDataException(HdRepoConfigReaderMessages.InvalidUserServiceUrl);
				}

				clientId = textLines[6];

				if (string.IsNullOrEmpty(clientId))
				{
					throw new InvalidDataException(HdRepoConfigReaderMessages.ClientIdError);
				}
			}

			return new UploadDestination
			{
				HubProductType = TemplateHubType.EvmeDexClassic,
				Name = name,
				SessionUrl = sessionUrl,
				UploadUrl = uploadUrl,
				RedirectUrl = redirectUrl,
				IdentityServer = idServer,
				ClientId = clientId
			};
		}

		/// <summary>
		/// Uses the first five lines as name, authorization URL, return URL, upload URL and
		/// redirect URL; a sixth line, if present, is ignored.
		/// </summary>
		private static UploadDestination ReadAdvance(IList<string> textLines)
		{
			if (textLines.Count < 5)
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.InvalidConfig);
			}

			string name = textLines[0];

			if (string.IsNullOrEmpty(name))
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.DisplayNameError);
			}

			string authorizationUrl = textLines[1];

			if (string.IsNullOrEmpty(authorizationUrl))
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.UIUrlError);
			}

			if (!IsValidUrl(authorizationUrl))
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.InvalidRedirectUrl);
			}

			string returnUrl = textLines[2];

			if (string.IsNullOrEmpty(returnUrl))
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.UIUrlError);
			}

			if (!IsValidUrl(returnUrl))
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.InvalidRedirectUrl);
			}

			// Unlike the Classic layout, no path suffix is required or trimmed here, so the upload
			// URL is stored as given.
			string uploadUrl = textLines[3];

			if (string.IsNullOrEmpty(uploadUrl))
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.UploadUrlError);
			}

			if (!IsValidUrl(uploadUrl))
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.InvalidUploadUrl);
			}

			string redirectUrl = textLines[4];

			if (string.IsNullOrEmpty(redirectUrl))
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.UIUrlError);
			}

			if (!IsValidUrl(redirectUrl))
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.InvalidRedirectUrl);
			}

			return new UploadDestination
			{
				HubProductType = TemplateHubType.EvmeDexAdvance,
				Name = name,
				AuthorizationUrl = authorizationUrl,
				ReturnUrl = returnUrl,
				UploadUrl = uploadUrl,
				RedirectUrl = redirectUrl
			};
		}

		/// <summary>
		/// Reads the whole input but keeps at most seven lines. The first five must be non-blank,
		/// lines six and seven may hold anything, and every line after the seventh must be blank.
		/// </summary>
		private static IList<string> ReadLines(TextReader reader)
		{
			List<string> lines = new List<string>();

			string line = reader.ReadLine();

			while (line != null && lines.Count < 5)
			{
				if (string.IsNullOrWhiteSpace(line))
				{
					throw new InvalidDataException(HdRepoConfigReaderMessages.InvalidConfig);
				}

				lines.Add(line);

				line = reader.ReadLine();
			}

			// Lines six and seven are kept even when blank so that the trimming loop below can
			// decide whether to drop them.
			while (line != null && lines.Count < 7)
			{
				lines.Add(line);

				line = reader.ReadLine();
			}

			while (line != null)
			{
				if (!string.IsNullOrWhiteSpace(line))
				{
					throw new InvalidDataException(HdRepoConfigReaderMessages.InvalidConfig);
				}

				line = reader.ReadLine();
			}

			// Only blanks at the end are removed. For example, five values followed by an empty
			// sixth line give a count of five, while a blank sixth line followed by a filled
			// seventh line stays at seven.
			while (lines.Count > 0 && string.IsNullOrWhiteSpace(lines[lines.Count - 1]))
			{
				lines.RemoveAt(lines.Count - 1);
			}

			// Reached when the input ends before five lines, including when the input is empty.
			if (lines.Count < 5)
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.InvalidConfig);
			}

			return lines;
		}

		/// <summary>
		/// Async counterpart of ReadLines; the two must enforce identical rules.
		/// </summary>
		private static async Task<IList<string>> ReadLinesAsync(TextReader reader)
		{
			List<string> lines = new List<string>();

			string line = await reader.ReadLineAsync();

			while (line != null && lines.Count < 5)
			{
				if (string.IsNullOrWhiteSpace(line))
				{
					throw new InvalidDataException(HdRepoConfigReaderMessages.InvalidConfig);
				}

				lines.Add(line);

				line = await reader.ReadLineAsync();
			}

			while (line != null && lines.Count < 7)
			{
				lines.Add(line);

				line = await reader.ReadLineAsync();
			}

			while (line != null)
			{
				if (!string.IsNullOrWhiteSpace(line))
				{
					throw new InvalidDataException(HdRepoConfigReaderMessages.InvalidConfig);
				}

				line = await reader.ReadLineAsync();
			}

			while (lines.Count > 0 && string.IsNullOrWhiteSpace(lines[lines.Count - 1]))
			{
				lines.RemoveAt(lines.Count - 1);
			}

			if (lines.Count < 5)
			{
				throw new InvalidDataException(HdRepoConfigReaderMessages.InvalidConfig);
			}

			return lines;
		}

		/// <summary>
		/// Accepts only absolute URIs with an http or https scheme, so relative paths and other
		/// schemes such as ftp fail.
		/// </summary>
		private static bool IsValidUrl(string urlstring)
		{
			Uri uri;

			return Uri.TryCreate(urlstring, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
		}
	}
}
