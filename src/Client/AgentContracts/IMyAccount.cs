using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.AgentContracts
{
    /// <summary>
    /// Signs the user in to the Torritix account.
    /// </summary>
    public interface IMyAccount
    {
        /// <summary>
        /// DoDeregisterDeviceAsync passes this token to DeRegisterAsync before clearing the stored
        /// registration.
        /// </summary>
        Task<string> GetAccessTokenAsync();
    }
}
