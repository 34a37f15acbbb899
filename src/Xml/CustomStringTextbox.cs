namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    /// <summary>
    /// A text box whose text is produced by a custom formatter and read back by a custom parser.
    /// </summary>
    internal class CustomStringTextbox : Control
    {
        /// <summary>
        /// The formatter
        /// </summary>
        private CustomActionSource formatter;
        
        /// <summary>
        /// The parser
        /// </summary>
        private CustomActionSource parser;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomStringTextbox"/> class.
        /// </summary>
        public CustomStringTextbox()
            : 
                base(ControlType.CustomStringTextbox)
        {
        }
        
        /// <summary>
        /// Gets or sets the formatter.
        /// </summary>
        /// <value>The formatter.</value>
        public CustomActionSource Formatter
        {
            // Null when the layout names no formatter.
            get
            {
                return this.formatter;
            }
            set
            {
                this.formatter = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the parser.
        /// </summary>
        /// <value>The parser.</value>
        public CustomActionSource Parser
        {
            get
            {
                return this.parser;
            }
            set
            {
                this.parser = value;
            }
        }
    }
}
