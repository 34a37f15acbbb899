namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    /// <summary>
    /// Maps a data model subtree into the property grid, given as a context and a root node path.
    /// </summary>
    internal class DataModelMapping : PropertyGridEntryBase
    {
        /// <summary>
        /// The data model source
        /// </summary>
        private readonly DataModelSource dataModelSource;
        
        private bool includeRoot;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DataModelMapping"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="rootNodePath">The path.</param>
        /// <param name="includeRoot">if set to <c>true</c> [include root].</param>
        public DataModelMapping(string context, string rootNodePath, bool includeRoot)
        {
            // The source is created once here and exposed read-only.
            this.dataModelSource = new DataModelSource(context, rootNodePath);
            // Chooses whether the root node itself is shown as well as its contents.
            this.includeRoot = includeRoot;
        }
        
        /// <summary>
        /// Gets the data model source.
        /// </summary>
        /// <value>The data model source.</value>
        public DataModelSource DataModelSource
        {
            get
            {
                return this.dataModelSource;
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether [include root].
        /// </summary>
        /// <value><c>true</c> if [include root]; otherwise, <c>false</c>.</value>
        public bool IncludeRoot
        {
            get
            {
                return this.includeRoot;
            }
            set
            {
                this.includeRoot = value;
            }
        }
    }
}
