/*
 * Contract for an open, disposable handle on workspace properties: the loaded properties, whether
 * edits can be saved, and an asynchronous save.
 */
using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml.Serialization;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Author.Files
{
    public interface IWorkspacePropertiesFile : IDisposable
    {
        AuthorWorkspaceProperties Properties { get; }

        bool IsReadOnly { get; }
        
        Task WriteChangesAsync();
    }
}
