namespace valdetor.Engine.ConfigurationLanguage
{
    /// <summary>
    /// Enum to define which type of content is represented in the configuration.
    /// </summary>
    public enum MclContentType
    {
        /// <summary>
        /// No content type is set
        /// </summary>
        None,
        /// <summary>
        /// Notebook is the content in the configuration
        /// </summary>
        Notebook,
        /// <summary>
        /// Dashboard is the content in the configuration
        /// </summary>
        Dashboard,
        /// <summary>
        /// Enrichment is the content in the configuration
        /// </summary>
        Enrichment,
        /// <summary>
        /// Package is the content type in the configuration
        /// </summary>
        Package,
        /// <summary>
        /// Investigation is the content type in the configuration
        /// </summary>
        Investigation,
        /// <summary>
        /// Block is the content type in the configuration
        /// </summary>
        Block,
        /// <summary>
        /// EnrichementBlock is the content type in the configuration
        /// </summary>
        EnrichmentBlock,
        /// <summary>
        /// Project is the content type in the configuration
        /// </summary>
        Project,
        /// <summary>
        /// EnrichmentNotebook is the content type in the configuration
        /// </summary>
        EnrichmentNotebook,
        /// <summary>
        /// ColorSettings is the content type in the configuration
        /// </summary>
        ColorSettings,
        /// <summary>
        /// UIColorSettings is the content type in the configuration
        /// </summary>
        UIColorSettings,
        /// <summary>
        /// ChartColorSettings is the content type in the configuration
        /// </summary>
        ChartColorSettings
    }
}
