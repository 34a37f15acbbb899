namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    /// <summary>
    /// When an element is expanded
    /// </summary>
    internal enum ExpandedMode
    {
        /// <summary>
        /// Zero means an element is never expanded automatically.
        /// </summary>
        Never = 0,
        OnParentExpanded = 1,
        OnPreSelect = 2,
        Always = 3,
    }
}
