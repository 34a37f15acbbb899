namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    /// <summary>
    /// When a displayed value is updated
    /// </summary>
    internal enum DisplayValueUpdateType
    {
        /// <summary>
        /// Zero means the displayed value is never refreshed.
        /// </summary>
        Never = 0,
        Dependend = 1,
        Monitoring = 2,
    }
}
