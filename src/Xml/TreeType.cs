namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    using System;
    
    /// <summary>
    /// A named root for a TreeEntryBase (node)
    /// </summary>
    internal class TreeType
    {
        /// <summary>
        /// A tree type gives a single root entry a name; the root may be an item or a reference.
        /// </summary>
        private readonly string id;
        
        /// <summary>
        /// TreeEntryBase (node) root
        /// </summary>
        private TreeEntryBase root;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="TreeType"/> class.
        /// </summary>
        /// <param name="id">The identification string for the variable.</param>
        public TreeType(string id)
        {
            this.id = id;
        }
        
        /// <summary>
        /// Gets the identification string for the variable.
        /// </summary>
        /// <value>The Id.</value>
        public string Id
        {
            get
            {
                return this.id;
            }
        }
        
        /// <summary>
        /// Gets or sets the root of the TreeType.
        /// </summary>
        /// <value>The root.</value>
        public TreeEntryBase Root
        {
            get
            {
                // Null until the layout assigns a root.
                return this.root;
            }
            set
            {
                this.root = value;
            }
        }
        
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return this.id;
        }
    }
}
