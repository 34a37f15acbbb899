namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    /// <summary>
    /// How a category is merged
    /// </summary>
    internal enum MergeType
    {
        /// <summary>
        /// Zero means a category is never merged.
        /// </summary>
        MergeNever = 0,
        MergeWithParent = 1,
        MergeWithSibling = 2,
        MergeAlways = 3,
    }
}
