using EvmeDex.TemplateHubServiceContracts.DataStructures;
using System;
using System.IO;
using System.Threading.Tasks;

namespace EvmeDex.Core.HubClient
{
    /// <summary>
    ///     Provides the ability to retrieve template versions from the Template Hub
    /// </summary>
    public interface ITemplateVersionsClient
    {

        /// <summary>
        ///     Retrieves a live version metaData from the Hub.
        /// </summary>
        /// <param name="templateId"> The TemplateId</param>
        /// <returns>
        ///     The live version metaData
        /// </returns>
        /// <exception cref="EvmeDex.Core.HubClient.Exceptions.NotAuthorizedException">Thrown when unauthorized</exception>
        /// <exception cref="EvmeDex.Core.HubClient.Exceptions.BadRequestException">Thrown when a bad request</exception>
        /// <exception cref="InvalidOperationException">Thrown for problems retrieving data from the hub</exception>
        Task<TemplateVersionContract> GetLiveVersionMetaDataAsync(string templateId, string accessToken);

        /// <summary>
        /// Retrieves a spesific metaData version from the Hub.
        /// </summary>
        /// <param name="templateId"> The TemplateId</param>
        /// <param name="versionId"> The VersionId </param>
        /// <returns>
        /// The version metaData
        /// </returns>
        /// <exception cref="EvmeDex.Core.HubClient.Exceptions.NotAuthorizedException">Thrown when unauthorized</exception>
        /// <exception cref="EvmeDex.Core.HubClient.Exceptions.BadRequestException">Thrown when a bad request</exception>
        /// <exception cref="InvalidOperationException">Thrown for problems retrieving data from the hub</exception>
        Task<TemplateVersionContract> GetTemplateVersionMetaDataAsync(string templateId, string versionId, string accessToken);

        /// <summary>
        /// Retrieves a package given a versionid.
        /// </summary>
        /// <param name="packageId">The Versionid for the package</param>
        /// <returns>
        /// Stream for package
        /// </returns>
        /// <exception cref="InvalidOperationException">Thrown for problems retrieving data from the hub</exception>
        Task<Stream> GetPackageByVersionIdAsync(string packageId, string accessToken);


    }
}
