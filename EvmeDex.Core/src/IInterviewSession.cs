/*
 * Live interview state in which the answers, current position and timezone offset are writable.
 * Status, pending and finished assembly results, download expiry and image access are read-only or
 * exposed through methods. The session is disposable, so whoever obtains one must dispose it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EvmeDex.Core.AssemblyTypes;
using EvmeDex.Core.FileStorage;
using EvmeDex.Core.ImageStorage;
using EvmeDex.Core.Types;
using Constants = EvmeDex.Core.Constants;

namespace EvmeDex.Core
{
	/// <summary>
	/// Represents an in-flight interview (where the next interview pages are being supplied)
	/// </summary>
	public interface IInterviewSession : IDisposable
	{
		string Answers { get; set; }
		string CurrentInterviewPosition { get; set; }
		int InterviewTimezoneOffset { get; set; }
		ProcessQueueState Status { get; }
		ProductVersion ProductVersion { get; }

		string CurrentInterviewTemplate { get; }
		IEnumerable<string> UnansweredVariables { get; }

		/// <summary>
		/// Pending and completed assembly outcomes are exposed as separate document and error
		/// lists.
		/// </summary>
		IEnumerable<DocumentMetaInfo> PendingAssembledDocuments { get; }
		IEnumerable<string> PendingAssemblyErrors { get; }

		IEnumerable<DocumentMetaInfo> AssembledDocuments { get; }
		IEnumerable<string> AssemblyErrors { get; }

		bool HasPendingAssemblies { get; }

		DateTime? DownloadExpireTime { get; }
		bool ShowContinueLink { get; }

		Task UpdateAsync();

		/// <summary>
		/// CancellationToken is fully qualified because System.Threading is not imported in this
		/// file.
		/// </summary>
		Task<StoredFile> GetImageAsync(Guid imageId, bool asThumbnail, System.Threading.CancellationToken cancellationToken);
		Task<Guid> AddImageAsync(string mediaType, Stream stream);
		Task RemoveUnusedImages(IEnumerable<Guid> existingImages);
	}
}
