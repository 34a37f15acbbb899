namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    /// <summary>
    /// Holds the control, the refresh behaviour and the optional formatter for one displayed value.
    /// </summary>
    internal class DisplayValue
    {
        /// <summary>
        /// The control
        /// </summary>
        private Control control;
        
        /// <summary>
        /// The update type
        /// </summary>
        private DisplayValueUpdateType updateType;
       
        /// <summary>
        /// The value formatter
        /// </summary>
        private ICustomValueFormatter formatter;

        /// <summary>
        /// Null until the layout assigns a control.
        /// </summary>
        public Control Control
        {
            get
            {
                return this.control;
            }
            set
            {
                this.control = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the type of the update.
        /// </summary>
        public DisplayValueUpdateType UpdateType
        {
            // Defaults to Never, the zero value.
            get
            {
                return this.updateType;
            }
            set
            {
                this.updateType = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the value formatter.
        /// </summary>
        public ICustomValueFormatter ValueFormatter
        {
            get
            {
                return this.formatter;
            }
            set
            {
                this.formatter = value;
            }
        }
    }
}
