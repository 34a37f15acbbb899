namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    using System.Collections.Generic;
    
    /// <summary>
    /// Refers to a tree type by id and carries variables for that use of it.
    /// </summary>
    internal class TreeTypeRef : TreeEntryBase
    {
        /// <summary>
        /// the tree node name in the tree view
        /// </summary>
        private readonly string treeTypeId;
        
        /// <summary>
        /// The variables
        /// </summary>
        private IList<VariableDefinitionBase> variables = new List<VariableDefinitionBase>();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="TreeTypeRef"/> class.
        /// </summary>
        /// <param name="treeTypeId">The id.</param>
        public TreeTypeRef(string treeTypeId)
        {
            // Only the id is kept; nothing here checks that the tree type exists.
            this.treeTypeId = treeTypeId;
        }
        
        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        public string Id
        {
            get
            {
                return this.treeTypeId;
            }
        }

        /// <summary>
        /// Gets or sets the variables.
        /// </summary>
        /// <value>The variables.</value>
        public IList<VariableDefinitionBase> Variables
        {
            get
            {
                return this.variables;
            }
            set
            {
                this.variables = value;
            }
        }
    }
}
