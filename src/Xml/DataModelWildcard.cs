namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    /// <summary>
    /// A DataModelWildcard
    /// </summary>
    internal sealed class DataModelWildcard : VariableDefinitionBase
    {
        /// <summary>
        /// The replacement token
        /// </summary>
        private readonly string wildcardToken;

        /// <summary>
        /// The context and path are fixed at construction and have no setter.
        /// </summary>
        private readonly DataModelSource dataModelSource;

        /// <summary>
        /// The type to use
        /// </summary>
        private DataModelElementType elementType;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DataModelWildcard"/> class.
        /// </summary>
        /// <param name="id">The identification string for the variable.</param>
        /// <param name="context">The context.</param>
        /// <param name="path">The path.</param>
        /// <param name="elementType">The element type.</param>
        /// <param name="wildcardToken">The wildcard token.</param>
        public DataModelWildcard(string id, string context, string path, DataModelElementType elementType, string wildcardToken)
            : 
                base(id)
        {
            // The token to be replaced by the elements the wildcard matches.
            this.wildcardToken = wildcardToken;
            // Selects nodes, values or both, per DataModelElementType.
            this.elementType = elementType;
            this.dataModelSource = new DataModelSource(context, path);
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
        /// Gets the token to replace.
        /// </summary>
        /// <value>The token to replace.</value>
        public string WildcardToken
        {
            get
            {
                return this.wildcardToken;
            }
        }
        
        /// <summary>
        /// Gets or sets the type of the element.
        /// </summary>
        /// <value>The type of the element.</value>
        public DataModelElementType ElementType
        {
            get
            {
                return this.elementType;
            }
            set
            {
                this.elementType = value;
            }
        }
    }
}
