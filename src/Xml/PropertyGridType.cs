namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// A PropertyGridType is the definition of the layout of a user
    /// for a given context (like signals, variables, ..)
    /// </summary>
    internal class PropertyGridType : PropertyGridEntryBase
    {
        /// <summary>
        /// The id has no setter and is also what ToString returns.
        /// </summary>
        private readonly string id;
        
        /// <summary>
        /// The category
        /// </summary>
        private string category;

        /// <summary>
        /// all variables available within a property
        /// </summary>
        private IList<VariableDefinitionBase> variables = new List<VariableDefinitionBase>();

        /// <summary>
        /// all entries in layout
        /// </summary>
        private IList<PropertyGridEntryBase> entries = new List<PropertyGridEntryBase>();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyGridType"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        public PropertyGridType(string id)
        {
            this.id = id;
        }
        
        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        public string Category
        {
            get
            {
                return this.category;
            }
            set
            {
                this.category = value;
            }
        }
        
        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        public string Id
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// Gets the variables.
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

        /// <summary>
        /// Gets the entries.
        /// </summary>
        /// <value>The entries.</value>
        public IList<PropertyGridEntryBase> Entries
        {
            get
            {
                return this.entries;
            }
            set
            {
                this.entries = value;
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
            // Returns the id, so debugger views and lists show the type by its id.
            return this.id;
        }
    }
}
