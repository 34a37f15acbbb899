namespace torneTec.HostCoreServer.DataModelDisplay{
    /// <summary>
    /// The kinds of elements in a layout
    /// </summary>
    public enum LayoutElement
    {
        /// <summary>
        /// The numbering names the element kinds of a layout, from tree types down to categories.
        /// </summary>
        TreeType = 0,
        TreeTypeMapping = 1,
        ItemTypeMapping = 2,
        TreeItemType = 3,
        PropertyGridType = 4,
        Category = 5,
    }
}
