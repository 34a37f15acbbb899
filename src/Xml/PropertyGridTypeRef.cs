namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    using System.Collections.Generic;
    
    /// <summary>
    /// Refers to a property grid type by id and carries variables for that use of it.
    /// </summary>
    internal class PropertyGridTypeRef : PropertyGridEntryBase
    {
        /// <summary>
        /// The type id
        /// </summary>
        private readonly string propertyGridId;
        
        /// <summary>
        /// The variables
        /// </summary>
        private IList<VariableDefinitionBase> variables = new List<VariableDefinitionBase>();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyGridTypeRef"/> class.
        /// </summary>
        /// <param name="refId">The ref id.</param>
        public PropertyGridTypeRef(string refId)
        {
            // Only the id is kept here; nothing in this class checks that the id exists.
            this.propertyGridId = refId;
        }
        
        /// <summary>
        /// Gets the type id.
        /// </summary>
        public string PropertyGridId
        {
            get
            {
                return this.propertyGridId;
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
