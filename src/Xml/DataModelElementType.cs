namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    /// <summary>
    /// The kind of data model elements to use
    /// </summary>
    internal enum DataModelElementType
    {
        /// <summary>
        /// Selects whether a wildcard expands over nodes, over values, or over both.
        /// </summary>
        NodesOnly = 0,
        ValuesOnly = 1,
        All = 2,
    }
}
