using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EvmeDex.Core.FileStorage;
using EvmeDex.Core.Models;
using EvmeDex.Core.Sessions;
using EvmeDex.Core.Types;

namespace EvmeDex.Core;

/// <summary>
/// A <see cref="IAssemblySessionManager{TKey}"/> is responsible for creating and maintaining assembly sessions in the current running app instance.
/// </summary>
public interface IAssemblySessionManager<TKey> where TKey : IPackageIdentifier
{
  /// <summary>
  /// Every call here is keyed by the session id string returned from CreateSessionAsync.
  /// </summary>
  Task<SessionStateDTO> GetSessionStateAsync(string sessionId);

  Task<ProcessQueueState> GetSessionProcessQueueStateAsync(string sessionId);

  /// <summary>
  /// Answers arrive as a string and the new session id is returned for later calls.
  /// </summary>
  Task<string> CreateSessionAsync(TKey packageIdentifier, string answers, ExternalImageStoreDetails imageStoreDetails, SessionOptionsDTO options);

  Task DestroySessionAsync(string sessionId);

  /// <summary>
  /// Answers are handed back as a stream, while the repository stores them as a string.
  /// </summary>
  Task<Stream> GetAnswersAsync(string sessionId);

  Task<IEnumerable<DocumentMetaInfo>> GetDocumentsAsync(string sessionId);

  Task<IEnumerable<Guid>> GetImageIdentifiersAsync(string sessionId);
}
