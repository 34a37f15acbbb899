namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    /// <summary>
    /// A display rule applies display switches to a property within one display context path.
    /// </summary>
    internal class DisplayRule
    {
        /// <summary>
        /// Set only in the constructor, so a rule's context cannot change later.
        /// </summary>
        private readonly string displayContext;
        
        /// <summary>
        /// The display switches
        /// </summary>
        private DisplaySwitches displaySwitches;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayRule"/> class.
        /// </summary>
        /// <param name="displayContext">The display context path.</param>
        public DisplayRule(string displayContext)
        {
            this.displayContext = displayContext;
        }
        
        /// <summary>
        /// Gets the display context path.
        /// </summary>
        /// <value>The display context path.</value>
        public string DisplayContext
        {
            get
            {
                return this.displayContext;
            }
        }
        
        /// <summary>
        /// Gets or sets the display switches.
        /// </summary>
        /// <value>The display switches.</value>
        public DisplaySwitches DislpaySwitches
        {
            // With ReadOnly equal to zero, only the Hide bit can be seen in this value.
            get
            {
                return this.displaySwitches;
            }
            set
            {
                this.displaySwitches = value;
            }
        }
    }
}
