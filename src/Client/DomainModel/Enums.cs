/*
 * Defines the enums of the client's domain model: the keys under which app settings and deployment
 * details are stored, editions, proxy options, warranty and source states, upload types, registry
 * value names and preferences.
 */
namespace Torritix.SupportAssist.Client.DomainModel
{
    /// <summary>
    /// Keys of the app settings and deployment details.
    /// </summary>
    public enum EAppSetting
    {
        AnyMstDeploymentStatusFailure,
        DeploymentMode,
        DeploymentType,
        DeviceGroupName,
        GrantKey,
        InstallOutsideDefinedRange,
        IsPendingMSTDeploymentChanges,
        LastGroupPolicyID,
        LatestSkuSymmetricKey,
        MstDeploymentStatus,
        MstPolicyGuid,
        OpmHostName,
        PendingKeyMigration,
        ProactiveCollectionStatus,
        ProjectType,
        ScheduleUploadLogOnFailure,
        ServerSettingUpdated,
        SkipRevocationCheck,
        Source,
        SymmetricKey
    }

    /// <summary>
    /// Editions of SupportAssist; a new device is Consumer.
    /// </summary>
    public enum EProjectType
    {
        Consumer,
        Commercial,
        MSP,
        TORRITIX
    }

    public enum EProxyOption
    {
        /// <summary>
        /// Direct is the first member and so the default, which GpoRegistryReader leaves in place
        /// when SaProxyOption is missing or fails to parse.
        /// </summary>
        Direct,
        Custom
    }

    public enum EWarrantyStatus
    {
        Found,
        NotFound
    }

    public enum EServerSettingUpdated
    {
        /// <summary>
        /// False is listed first, so False maps to 0 and True to 1, and an unset value reads as
        /// False.
        /// </summary>
        False,
        True
    }

    public enum ESourceType
    {
        Direct,
        Partner
    }

    public enum EUploadType
    {
        ON_DEMAND
    }

    /// <summary>
    /// Values under the agent's registry key.
    /// </summary>
    public enum ERegistryKey
    {
        MstPresent,
        Source,
        DeleteRegistrationData,
        /// <summary>
        /// Enum.GetName on this member gives the registry value name that SystemStateLogger reads
        /// on each call to decide whether to write.
        /// </summary>
        StateLogging
    }

    public enum EPreference
    {
        AutoDownloadUpdate
    }
}
