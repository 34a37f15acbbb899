namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    internal class GroupedProperty : PropertyGridEntryBase
    {
        /// <summary>
        /// The values fill the placeholders in their layout order, so "{0}.{1}: {2}" takes three
        /// values.
        /// </summary>
        private string formatString;

        /// <summary>
        /// A .NET format string like "{0}.{1}: {2}" where the last token
        /// will be replaced with a value in the same order as specified
        /// in the layout file.
        /// </summary>
        public string FormatString
        {
            get
            {
                return this.formatString;
            }
            set
            {
                this.formatString = value;
            }
        }
    }
}
