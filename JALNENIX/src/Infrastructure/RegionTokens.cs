namespace JALNENIX.Infrastructure
{
    /// <summary>
    /// As the name implies, this enum acts as a constant list of unique strings that are to be used 
    /// as Region names.  If anything should ever change with the names of these regions
    /// change can be done from a central place.
    /// </summary>
    public enum RegionTokens
    {
        /// <summary>
        /// The enum member names are used as the region names, so renaming a member renames its
        /// region everywhere it is referenced.
        /// </summary>
        HomeRegion,
        AppLogoRegion,
        PrinterStatusRegion,
        CurrentProductRegion,
        ImageQueueRegion,
        UserMenuRegion,
        DialogRegion,
        PopupMessageRegion,
        UserNotificationRegion,
        OverlayRegion,
        PreviewImageRegion,
    }
}
