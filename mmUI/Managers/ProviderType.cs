namespace mmUI.Managers
{
    /// <summary>
    /// Database providers are queried dependening on the one chosen by
    /// the user.
    /// </summary>
    public enum ProviderType {
        XmlFile,
        GoogleAccount,
        /// <summary>
        /// Default for the stored providerType setting.
        /// </summary>
        Unknown
    }
}
