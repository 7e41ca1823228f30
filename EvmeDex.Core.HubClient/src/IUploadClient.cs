using System;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Core.HubClient.Models;
using EvmeDex.TemplateHubServiceContracts.DataStructures;
using TempFileUploadModel = EvmeDex.Core.HubClient.Models.TempFileUploadModel;

namespace EvmeDex.Core.HubClient
{
    /// <summary>
    ///     Provides the ability to upload Packages to the Template Hub
    /// </summary>
    public interface IUploadClient
    {
        /// <summary>
        ///     Beginning an upload session prepares the API
        ///     to expect a number of new packages to be uploaded
        /// </summary>
        /// <returns>The upload session identifier</returns>
        Task<Guid> BeginUploadSessionAsync(string accessToken, CancellationToken cancellationToken);

        /// <summary>
        ///     Uploads a single DIA package
        /// </summary>
        /// <param name="package">Contains all of the information for an upload package</param>
        /// <returns>A unique identifier for the upload instance</returns>
        /// <exception cref="System.Net.Http.HttpRequestException">Thrown for errors updating templates</exception>
        Task<TempUploadFileContract> UploadPackageAsync(TempFileUploadModel package, string accessToken,
            CancellationToken cancellationToken);

        /// <summary>
        ///     Removes a single uploaded package from an upload session
        /// </summary>
        /// <param name="sessionId">The upload session identifier</param>
        /// <param name="uploadId">The identifier of the upload to remove</param>
        /// <exception cref="System.Net.Http.HttpRequestException">Thrown for errors removing the upload</exception>
        Task RemoveUploadAsync(Guid sessionId, Guid uploadId, string accessToken);

        /// <summary>
        /// Uploads a package for its main template
        /// </summary>
        /// <returns>The unique Id of the template</returns>
        Task<Guid> UploadPackageToAdvanceAsync(TempFileUploadModel package, string accessToken,
            CancellationToken cancellationToken);
    }
}
