/*
 * Opens and ends test assembly sessions on a named-pipe service on the same machine, and fetches a
 * session's answers. The answers arrive as Base64 text of gzip-compressed UTF-8 and are unpacked
 * here before being returned. Session creation and destruction pass straight through to the
 * channel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.ServiceModel;
using System.Threading.Tasks;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using EvmeDex.Platform.WorkspaceServices.Contracts;
using EvmeDex.Platform.Parser;
using System.Text;
using System.Xml;

namespace EvmeDex.Platform.WorkspaceServices.Client.Proxies
{
	/// <summary>
	/// WCF client for test assembly sessions; it raises the binding quotas, so large answer
	/// payloads stay within the receive limit.
	/// </summary>
	public class TestAssemblyManagementClient : ClientBase<ITestAssemblyManagementService>, ITestAssemblyManagementService
	{
		public TestAssemblyManagementClient() : base(CreateBinding(), new EndpointAddress($"net.pipe://localhost/TestAssemblyManagementService")) { }

		/// <summary>
		/// This method must be static because it runs inside the base constructor call, before the
		/// instance exists; both sizes are int.MaxValue (2,147,483,647 bytes).
		/// </summary>
		private static NetNamedPipeBinding CreateBinding()
		{
			return new NetNamedPipeBinding { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue, ReaderQuotas = XmlDictionaryReaderQuotas.Max };
		}

		public Task<CreateAssemblySessionResultDTO> CreateAssemblySessionAsync(string workspaceFolderPath, string templateFileName, string answers, bool presentInterview)
		{
			return Channel.CreateAssemblySessionAsync(workspaceFolderPath, templateFileName, answers, presentInterview);
		}

		public Task DestroyAssemblySessionAsync(string sessionID)
		{
			return Channel.DestroyAssemblySessionAsync(sessionID);
		}

		public async Task<string> GetAnswersAsync(string sessionId)
		{
			// Invalid Base64 throws FormatException on the next line, and bytes that are not gzip
			// throw during decompression.
			string wireText = await Channel.GetAnswersAsync(sessionId);
			byte[] data = Convert.FromBase64String(wireText);
			using (MemoryStream compressedStream = new MemoryStream(data))
			using (MemoryStream decompressedStream = new MemoryStream())
			{
				// Disposing the gzip stream right after the copy also closes compressedStream,
				// while decompressedStream stays usable for ToArray.
				using (GZipStream gzipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
				{
					gzipStream.CopyTo(decompressedStream);
				}
				return Encoding.UTF8.GetString(decompressedStream.ToArray());
			}
		}
	}
}
