/*
 * Holds fixed code and description pairs for registration errors; each is a static readonly tuple
 * with its fields named Code and Description.
 */
namespace Torritix.SupportAssist.Client.DomainModel
{
    /// <summary>
    /// Errors of the device registration.
    /// </summary>
    public static class RegistrationConstants
    {
        public static readonly (string Code, string Description) SymmetricKeyIsMissing = ("REG-1001", "Symmetric key is missing.");

        public static readonly (string Code, string Description) RefreshTokenNotExist = ("REG-1002", "Refresh token does not exist.");
    }
}
