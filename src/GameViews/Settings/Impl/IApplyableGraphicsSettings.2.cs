namespace GameViews.Settings.Impl
{
    /// <summary>
    /// Pending graphics changes waiting to be applied or thrown away.
    /// </summary>
    public interface IApplyableGraphicsSettings {
        bool hasChanges { get; }

        /// <summary>
        /// The settings are passed by ref so the changes are written into the caller's copy.
        /// </summary>
        void ApplyChangesTo(ref GraphicsSettingsData settings);
        void DiscardPendingChanges();
    }
}
