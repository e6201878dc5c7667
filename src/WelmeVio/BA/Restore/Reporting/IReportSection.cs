namespace WelmeVio.BA.Restore.Reporting
{
    /// <summary>
    /// Provides interface for restore report section
    /// </summary>
    public interface IReportSection
    {
        /// <summary>
        /// Gets or sets the section category.
        /// </summary>
        /// <value>The category.</value>
        string Category { get; set; }

        /// <summary>
        /// Applies specific report section settings.
        /// </summary>
        /// <param name="settings">The section settings.</param>
        void SetSettings(SectionSettings settings);
    }
}
