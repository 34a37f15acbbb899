namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    using System.Collections.Generic;
    
    /// <summary>
    /// A category groups variables in the property grid, with label, icon, description, help id,
    /// merge rule and expand mode.
    /// </summary>
    internal class Category
    {
        private readonly string id;
        
        /// <summary>
        /// The lable
        /// </summary>
        private ComplexDataModelString label;
        
        /// <summary>
        /// The icon
        /// </summary>
        private ComplexDataModelString icon;
        
        /// <summary>
        /// The description
        /// </summary>
        private ComplexDataModelString description;
        
        /// <summary>
        /// The help identifier
        /// </summary>
        private ComplexDataModelString helpId;
        
        /// <summary>
        /// Starts as an empty list; the setter can replace it, including with null.
        /// </summary>
        private IList<VariableDefinitionBase> variables = new List<VariableDefinitionBase>();

        /// <summary>
        /// Unless set otherwise, a category is always merged.
        /// </summary>
        private MergeType mergeType = MergeType.MergeAlways;

        /// <summary>
        /// Unless set otherwise, a category is always expanded.
        /// </summary>
        private ExpandedMode expand = ExpandedMode.Always;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Category"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        public Category(string id)
        {
            // The id has no setter, so it is fixed after construction.
            this.id = id;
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
        /// Gets or sets the lable.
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
        /// Gets or sets the icon.
        /// </summary>
        public ComplexDataModelString Icon
        {
            get
            {
                return this.icon;
            }
            set
            {
                this.icon = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public ComplexDataModelString Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the help identifier.
        /// </summary>
        public ComplexDataModelString HelpId
        {
            get
            {
                return this.helpId;
            }
            set
            {
                this.helpId = value;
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
        /// Gets or sets the merge.
        /// </summary>
        /// <value>The merge.</value>
        public MergeType Merge
        {
            get
            {
                return this.mergeType;
            }
            set
            {
                this.mergeType = value;
            }
        }

        /// <summary>
        /// Gets or sets the expand.
        /// </summary>
        /// <value>The expand.</value>
        public ExpandedMode Expand
        {
            get
            {
                return this.expand;
            }
            set
            {
                this.expand = value;
            }
        }
    }
}
