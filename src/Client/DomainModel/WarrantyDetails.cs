namespace Torritix.SupportAssist.Client.DomainModel
{
    /// <summary>
    /// Warranty of the device.
    /// </summary>
    public class WarrantyDetails
    {
        /// <summary>
        /// NotFound after an MST save triggers a forced warranty refresh.
        /// </summary>
        public EWarrantyStatus Status { get; set; }
    }
}
