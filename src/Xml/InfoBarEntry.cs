namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    /// <summary>
    /// An entry in an InfoBar.
    /// </summary>
    internal class InfoBarEntry
    {
        /// <summary>
        /// The label
        /// </summary>
        private ComplexDataModelString label;
        
        /// <summary>
        /// The value
        /// </summary>
        private ComplexDataModelString value;

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        public ComplexDataModelString Label
        {
            get
            {
                return this.label;
            }
            set
            {
                this.label = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public ComplexDataModelString Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }
    }
}
