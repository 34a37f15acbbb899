namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    /// <summary>
    /// The information read from a data model element
    /// </summary>
    internal enum DataModelGetter
    {
        /// <summary>
        /// Names which piece of information is read from a data model element.
        /// </summary>
        Name = 0,
        DisplayName = 1,
        Value = 2,
        DisplayValue = 3,
        MinRangeValue = 4,
        MaxRangeValue = 5,
        Unit = 6,
        ChildrenCount = 7,
    }
}
