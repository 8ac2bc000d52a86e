/*
 * Declares one asynchronous operation that uploads the collections of a given EUploadType.
 */
using Torritix.SupportAssist.Client.DomainModel;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.AgentContracts
{
    /// <summary>
    /// Uploads the collections.
    /// </summary>
    public interface IFileUpload
    {
        Task UploadCollectionsAsync(EUploadType uploadType);
    }
}
