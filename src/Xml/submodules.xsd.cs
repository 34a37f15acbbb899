namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    /// <summary>
    /// A context menu entry pairs a label with a custom action and the data model source passed to
    /// it as sender.
    /// </summary>
    internal class ContextMenuEntry
    {
        /// <summary>
        /// The label
        /// </summary>
        private ComplexDataModelString label;
        
        /// <summary>
        /// The custom action source
        /// </summary>
        private CustomActionSource actionSource;
        
        /// <summary>
        /// The sender
        /// </summary>
        private DataModelSource sender;
        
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
        /// Gets or sets the sender.
        /// </summary>
        public DataModelSource Sender
        {
            get
            {
                return this.sender;
            }
            set
            {
                this.sender = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the name of the action.
        /// </summary>
        public CustomActionSource ActionSource
        {
            get
            {
                return this.actionSource;
            }
            set
            {
                this.actionSource = value;
            }
        }
    }
}
