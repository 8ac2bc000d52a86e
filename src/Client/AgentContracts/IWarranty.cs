using Torritix.SupportAssist.Client.DomainModel;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.AgentContracts
{
    /// <summary>
    /// Fetches the device warranty.
    /// </summary>
    public interface IWarranty
    {
        /// <summary>
        /// Called with true after an MST save when the stored status is NotFound.
        /// </summary>
        Task<WarrantyDetails?> GetWarrantyAsync(bool forceRefresh);
    }
}
